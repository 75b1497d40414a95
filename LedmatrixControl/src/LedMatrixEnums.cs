using System;

namespace LedmatrixControl
{
    [Serializable]
    public enum LedSyle { Round, Square }
    
    [Serializable]
    public enum ItemType { None, BaseGraphic, Graphic, Text }

    /// <summary>
    /// Unknown is fixed at 128, clear of the positional segment values 0 to 2; Body and Single
    /// take the next free values, 3 and 4.
    /// </summary>
    [Serializable]
    public enum MatrixSegment { Top, Mid, Bottom, Unknown = 128, Body = 3, Single = 4 }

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
        Zoom,
        SingleItemSelect,
        NotSelectable
    }

    /// <summary>
    /// Scroll direction stored on an item; nothing animates it in the editor.
    /// </summary>
    [Serializable]
    public enum ItemDirection { NoIntended, Left, North, LEFT_TO_RIGHT }

    [Serializable]
    public enum ItemSpeed { Normal, Medium, VeryFast }
}
