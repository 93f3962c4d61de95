/*
 * Kinds of layout piece: a plain layout piece, a grime piece or a border piece.
 */
namespace Game.Components {
    public enum LayoutPieceType
    {
        LayoutPiece,
        GrimePiece,
        BorderPiece
    }
}
