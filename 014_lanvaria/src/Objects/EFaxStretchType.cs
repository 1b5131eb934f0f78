/*
 * Width fitting modes: none, enlarge the canvas, then fit, enlarge only, or shrink only, each by X
 * or by XY.
 */
namespace lanvaria.Objects
{
    public enum EFaxStretchType
    {
        Nothing,
        EnlargeCanvasToMaxWidth,
        FitMaxWidthByX,
        FitMaxWidthByXY,
        OnlyEnlargeToMaxWidthByX,
        OnlyEnlargeToMaxWidthByXY,
        OnlySmallerToMaxWidthByX,
        OnlySmallerToMaxWidthByXY,
    }
}
