/*
 * Resource file kinds: JSON, SION, text zip, Prolog and PNG files.
 */
namespace Game.Util {
    public enum ResourceType
    {
        JSONFile, SIONFile, TextZip, PrologFile,
        PngFile
    }
}
