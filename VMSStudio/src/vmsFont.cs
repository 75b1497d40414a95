/*
 * Holds a 6-row by 5-column dot grid for letter A, one int per dot, 1 marking set.
 */
using System.Windows;

using System.Windows.Controls;

namespace VMSStudio
{
    class vmsFont
    {
        static public readonly int[,] vmsFont_A = new int[6, 5]
        {
          { 0, 1, 1, 0, 0},
          { 1, 0, 0, 1, 0},
          { 1, 0, 0, 1, 0},
          { 1, 1, 1, 1, 0},
          { 1, 0, 0, 1, 0},
          { 1, 0, 0, 1, 0}
         };
    }
}
