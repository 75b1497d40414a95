/*
 * Pattern values follow declaration order, while actuator states carry explicit, non-sequential
 * values.
 */
using System;

namespace VMSNetworkClassLib
{
    public enum abPatterns { Blank, Right, Left, Double, WigWag }
    public enum abActuatorOps { Raised = 0, Lowered = 1, None = 4, Raising = 2, Lowering = 3, UpBlock = 5, DownBlock = 6 }
}
