/*
 * Lists the six colour choices, valued 0 to 5 in declared order.
 */
namespace LedmatrixControl.VMSStudioClasses
{
    public enum colorValue { black, red, green, blue, amber, white }
}
