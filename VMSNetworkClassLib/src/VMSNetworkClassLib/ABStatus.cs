/*
 * Holds the state of a unit: beacons, work lights, low battery, comms failure, front/back
 * patterns, actuator operation and the control type last used. unpdateABStatus updates this state
 * from a received byte message of code/length/value records. The copy constructor and
 * abCompareProperty let callers snapshot the state and later check whether it has changed.
 */
using System;


namespace VMSNetworkClassLib
{
    /// <summary>
    /// Marks the type as serializable, which covers all of its fields, private ones included.
    /// </summary>
    [Serializable]
    public class ABStatus
    {
        /// <summary>
        /// Only AB_POWER_P has an explicit value; the rest count up from it: AB_UP_U is 0x33,
        /// AB_DOWN_D 0x34 and so on up to AB_SEQUENCE_Q at 0x38.
        /// </summary>
        public  enum abControlType { None = 0, AB_POWER_P = 0x32, AB_UP_U, AB_DOWN_D, AB_BEACON_W, AB_WL_p, AB_WR_p, AB_SEQUENCE_Q };

        private bool abIsBeaconOn;
        /// <summary>
        /// IsBeaconOn2 and IsBeaconOn3 are only set through their properties or copied; the parser
        /// and abCompareProperty do not touch them.
        /// </summary>
        private bool abIsBeaconOn2;
        private bool abIsBeaconOn3;
        private bool abIsWorkLightRightOn;
        private bool abIsWorkLightLeftOn;
        private bool abIsLowBat;
        private bool abIsCommsFail;
        private bool abIsFront;
        private abPatterns abPatternsFront;
        private abPatterns abPatternsBack;
        private abActuatorOps abActuator_Ops;

        private abControlType abCurrentControlType;

        public abControlType ABCurrentControlType
        {
            get { return abCurrentControlType; }
            set { abCurrentControlType = value; }
        }
        /// <summary>
        /// abIsBeaconOn2, abIsBeaconOn3 and abCurrentControlType are not assigned here and keep
        /// their language defaults: false, false and None.
        /// </summary>
        public ABStatus()
        {
            this.abIsBeaconOn = false;
            this.abIsWorkLightRightOn = false;
            this.abIsWorkLightLeftOn = false;
            this.abIsLowBat = false;
            this.abIsCommsFail = false;
            this.abIsFront = false;
            this.abPatternsFront = abPatterns.Blank;
            this.abPatternsBack = abPatterns.Blank;
            this.abActuator_Ops = abActuatorOps.None;
        }

        /// <summary>
        /// Copies every field, the control type included; passing null throws when the first
        /// property is read.
        /// </summary>
        public ABStatus(ABStatus abs)
        {
            this.abCurrentControlType = abs.ABCurrentControlType;
            this.abIsBeaconOn = abs.IsBeaconOn;
            this.abIsBeaconOn2 =  abs.IsBeaconOn2;
            this.abIsBeaconOn3 =  abs.IsBeaconOn3;
            this.abIsWorkLightRightOn = abs.IsWorkLightRightOn;
             this.abIsWorkLightLeftOn = abs.IsWorkLightLeftOn;
             this.abIsLowBat = abs.IsLowBat;
             this.abIsCommsFail = abs.IsCommsFail;
             this.abIsFront = abs.IsFront;
             this.abPatternsFront = abs.PatternsFront;
             this.abPatternsBack = abs.PatternsBack;
             this.abActuator_Ops = abs.ActuatorOps;
        }
      
        /// <summary>
        /// Parses records that start at byte 3. Each record is a one-byte code, a one-byte length,
        /// then the value; only the first value byte is read. After a record, i moves ahead by 2
        /// plus the length. Codes E and P, and unknown codes, are skipped without changing any
        /// state.
        /// </summary>
        public  void unpdateABStatus(byte[] receivedData)
        {
             char code; int i = 3;
            // Needs i + 1 in range so the length byte can be read. With bytes [x, x, x, 'W', 1, 1,
            // 'B', 1, 0], i = 3 turns the beacon on and moves to 6, i = 6 clears low battery and
            // moves to 9, and then the loop ends.
            while (i < receivedData.Length - 1)
            {
                code = (char)receivedData[i];
                int length = (int)receivedData[i + 1];

                // Stops when a record has a code and length but no value byte, as happens when the
                // message ends right after a length.
                if (i + 2 >= receivedData.Length)
                    break;

                switch (code)
                {
                    case 'W':
                        // Convert.ToBoolean on a byte is true for any non-zero value, so 1 and 255
                        // both mean on.
                        if (this.IsBeaconOn != Convert.ToBoolean(receivedData[i + 2]))
                            this.IsBeaconOn = Convert.ToBoolean(receivedData[i + 2]);
                        break;
                    case 'Q':
                        // The byte is cast without a range check, so values not named in
                        // abPatterns are still stored.
                        if (this.PatternsBack != (abPatterns)receivedData[i + 2])
                            this.PatternsBack = (abPatterns)receivedData[i + 2];
                        break;
                    case 'B':
                        if(this.IsLowBat != Convert.ToBoolean(receivedData[i+2]))
                              this.IsLowBat = Convert.ToBoolean(receivedData[i + 2]);
                        break;
                    // Only the right work light is driven by this code; the left one is never
                    // changed by the parser.
                    case 'p': //work light
                        if (this.IsWorkLightRightOn != Convert.ToBoolean( receivedData[i + 2]))
                            this.IsWorkLightRightOn = Convert.ToBoolean(receivedData[i + 2]);
                        break;
                    case 'I':
                        // As with patterns, any byte value is accepted as an abActuatorOps.
                        if (this.ActuatorOps != (abActuatorOps)receivedData[i + 2])
                            this.ActuatorOps = (abActuatorOps)receivedData[i + 2];
                        break;
                    case 'E': // comm fail
                        break;
                    case 'P':
                        break;
                    default:
                        break;
                }
                // Uses the declared length rather than the single byte read, so longer values are
                // skipped whole.
                i = i + 2 + length;
            }
        }

        #region Properties
        public bool IsBeaconOn
        {
            get
            {
                return abIsBeaconOn;
            }
            set
            {
                abIsBeaconOn = value;
            }
        }

        public bool IsBeaconOn2
        {
            get
            {
                return abIsBeaconOn2;
            }
            set
            {
                abIsBeaconOn2 = value;
            }
        }
        public bool IsBeaconOn3
        {
            get
            {
                return abIsBeaconOn3;
            }
            set
            {
                abIsBeaconOn3 = value;
            }
        }

        public bool IsWorkLightRightOn
        {
            get
            {
                return abIsWorkLightRightOn;
            }
            set
            {
                abIsWorkLightRightOn = value;
            }
        }

        public bool IsWorkLightLeftOn
        {
            get
            {
                return abIsWorkLightLeftOn;
            }
            set
            {
                abIsWorkLightLeftOn = value;
            }
        }

        public bool IsLowBat
        {
            get
            {
                return abIsLowBat;
            }
            set
            {
                abIsLowBat = value;
            }
        }

        public bool IsCommsFail
        {
            get
            {
                return abIsCommsFail;
            }
            set
            {
                abIsCommsFail = value;
            }
        }

        public bool IsFront
        {
            get
            {
                return abIsFront;
            }
            set
            {
                abIsFront = value;
            }
        }

        public abPatterns PatternsFront
        {
            get
            {
                return abPatternsFront;
            }
            set
            {
                abPatternsFront = value;
            }
        }

        public abPatterns PatternsBack
        {
            get
            {
                return abPatternsBack;
            }
            set
            {
                abPatternsBack = value;
            }
        }

        public abActuatorOps ActuatorOps
        {
            get
            {
                return abActuator_Ops;
            }
            set
            {
                abActuator_Ops = value;
            }
        }

        /// <summary>
        /// Returns true only when the nine listed fields match. The control type and beacons 2 and
        /// 3 are ignored, so states that differ only there compare equal. A null argument throws.
        /// </summary>
        public bool abCompareProperty(ABStatus _ab)
        {
            if (_ab.abActuator_Ops != abActuator_Ops ||
                 _ab.abIsBeaconOn != abIsBeaconOn ||
                 _ab.abIsCommsFail != abIsCommsFail ||
                 _ab.abIsFront != abIsFront ||
                 _ab.abIsLowBat != abIsLowBat ||
                 _ab.abIsWorkLightLeftOn != abIsWorkLightLeftOn ||
                 _ab.abIsWorkLightRightOn != abIsWorkLightRightOn ||
                 _ab.abPatternsBack != abPatternsBack ||
                 _ab.abPatternsFront != abPatternsFront)
                return false;

            return true;
        }
      
#endregion
    }

    
}
