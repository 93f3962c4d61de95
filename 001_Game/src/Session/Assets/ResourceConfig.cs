/*
 * Plain field holder; the string fields and pack start unset, and scale defaults to one.
 */
namespace Game.Session.Assets
{
    public class ResourceConfig
    {
        public string material;
        public string atlasjson;
        public Services.Platform.PackID pack;

        public int scale = 1;
    }
}
