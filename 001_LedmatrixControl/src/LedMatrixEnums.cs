using System;

namespace LedmatrixControl
{
    [Serializable]
    public enum LedSyle { Round, Square }
    
    [Serializable]
    public enum ItemType { None, BaseGraphic, Graphic, Text }

    /// <summary>
    /// Unknown is fixed at 128, clear of the positional segment values 0 to 2.
    /// </summary>
    [Serializable]
    public enum MatrixSegment { Top, Mid, Bottom, Unknown = 128 }

    /// <summary>
    /// Tools are numbered by position, so reordering changes stored values.
    /// </summary>
    [Serializable]
    public enum SelectionMode
    {
        Default,
        Pen,
        Line,
        Rectangle,
        FilledRectangle,
        Circle,
        FilledCircle,
        EllipseCenterd,
        FilledEllipse,
        FloodFill,
        EllipseRect,
        Rubber,
        Pan,
        Text,
        Move,
        Zoom
    }
}
