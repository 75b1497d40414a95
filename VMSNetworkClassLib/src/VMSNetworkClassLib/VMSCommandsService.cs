/*
 * Builds outgoing command packets for a sign client and parses its replies. getCommandByteData
 * lays out STX, a sequence number, a two-digit command code, the IMEI padded to 15 characters,
 * command-specific fields read from the VMSClient, a two-hex-digit checksum and ETX; the char and
 * string variants wrap the same bytes. checkStringCommandType works the other way: it cuts one
 * packet out of received text, checks framing, checksum and IMEI, copies the sequence number back
 * onto the client and splits the payload into strings by fixed offsets. All conversion between
 * text and bytes goes through ASCII encoding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace VMSNetworkClassLib 
{
    public class VMSCommandsService
    {

        /********* Class for handling the commands sent from and to VMS clients ***/ 

        //******Events*******
        public delegate void commandsLogMessageEventHandler(string message);
        public static event commandsLogMessageEventHandler onVMSCommandsMessage;
        //*******
        private static int length_imei = 15;
        /// <summary>
        /// ASCII control characters 2 and 3, which open and close every packet.
        /// </summary>
        private static string STX = Char.ConvertFromUtf32(2);
        private static string ETX = Char.ConvertFromUtf32(3);

        /// <summary>
        /// Outgoing codes are sent as the decimal text of the value, two digits wide, e.g.
        /// GPS_REQUEST 0x0A goes out as "10" and UNLOCK 0x0C as "12". ACK and NACK are returned
        /// after matching the bytes 0x06 and 0x15, not their own numbers, and UNKNOWN is also what
        /// the parser returns for any reply it rejects.
        /// </summary>
        public enum commandTypeEnum
        {
            VERSION_REQUEST =       0x01,
            STATUS_REQUEST =        0x03,
            READ_FRAME =            0x04,
            WRITE_FRAME =           0x05,
            WRITE_SCHEDULE =        0x06,
            READ_SCHEDULE =         0x07,
            VMS_ON_OF =             0x08,
            SOFT_RESET =            0x09,
            GPS_REQUEST =           0x0A,
            UNLOCK  =               0x0C,
            SETMESSAGE =            0x0D,
            COMMANDERROR =          0x0E,
            UNKNOWN      =          0x64,
            ACK         =           0x61, 
            NACK        =           0x60,
            NEWLINE     =           0x0B,
            ValidationandSchedulingDnloadCompleted = 0x20,
            BTsetMessageComplete =  0x21
        }

        public VMSCommandsService()
        {
            
        }

        /// <summary>
        /// Packet layout by offset: 0 STX, 1 the sequence number as decimal text (one character
        /// while it stays below 10), 2-3 command code, 4-18 IMEI, then any payload, two checksum
        /// characters and ETX. Payload values come from fields the caller sets on senderClient
        /// beforehand, such as VMS_PASSWORD for UNLOCK or VMSScheduleToBeSent for WRITE_SCHEDULE.
        /// Commands without a case, such as SOFT_RESET, carry no payload.
        /// </summary>
        public byte[] getCommandByteData(commandTypeEnum commandType, VMSClient senderClient)
        {
            //needed data
            String dataString = senderClient.sequenceNumber.ToString();
            // Leading spaces fill the IMEI out to 15 characters; the parser compares replies
            // against the same padded form.
            String vmsIMEI = senderClient.VMS_IMEI.PadLeft(length_imei, ' ');
            // Decimal text of the code, e.g. STATUS_REQUEST gives "3", which becomes "03" when the
            // header is built.
            String command_type = ((int)commandType).ToString("D");
            String CRC = "  ";

            List<byte> mydataBytes = new List<byte>();
            List<byte> myCommandBytes = new List<byte>();
            
            // optional data according to command type
            switch (commandType)
            {
                case commandTypeEnum.UNLOCK:
                    // The password is right-aligned in a 20-character field with leading spaces.
                    mydataBytes.AddRange(string2Bytes(senderClient.VMS_PASSWORD.PadLeft(20, ' ')));
                    break;
                case commandTypeEnum.WRITE_FRAME:
                    // frameTobeSent counts from 1, so frame 1 is fetched at index 0 of the message
                    // being sent.
                    byte[] frame =senderClient.MyMessageToBeSent.getFrameData((senderClient.frameTobeSent-1));
                    // Fields follow as message position (3 digits), frame number (2), total frames
                    // (2) and the frame length in hexadecimal without padding, e.g. 200 bytes
                    // gives "C8" and 10 bytes gives "A", and then the raw frame bytes.
                    mydataBytes.AddRange(string2Bytes(senderClient.SENTMSGPOS.ToString().PadLeft(3, '0')));
                    mydataBytes.AddRange(string2Bytes(senderClient.frameTobeSent.ToString().PadLeft(2, '0')));
                    mydataBytes.AddRange(string2Bytes(senderClient.MyMessageToBeSent.frames.Count.ToString().PadLeft(2, '0')));
                    mydataBytes.AddRange(string2Bytes(frame.Length.ToString("X")));
                    mydataBytes.AddRange(frame);
                    break;
                case commandTypeEnum.WRITE_SCHEDULE:
                    // Schedule fields are fixed width with leading zeros: slot 2, message 3,
                    // weekdays 7, then start date, start time, end date and end time at 6 each, 36
                    // characters in all.
                    mydataBytes.AddRange(string2Bytes(senderClient.VMSScheduleToBeSent.slotNumber.PadLeft(2, '0')));
                    mydataBytes.AddRange(string2Bytes(senderClient.VMSScheduleToBeSent.messageNumber.PadLeft(3, '0')));
                    mydataBytes.AddRange(string2Bytes(senderClient.VMSScheduleToBeSent.getDaysOfTheWeek().PadLeft(7, '0')));
                    mydataBytes.AddRange(string2Bytes(senderClient.VMSScheduleToBeSent.startDate.PadLeft(6, '0')));
                    mydataBytes.AddRange(string2Bytes(senderClient.VMSScheduleToBeSent.startTime.PadLeft(6, '0')));
                    mydataBytes.AddRange(string2Bytes(senderClient.VMSScheduleToBeSent.endDate.PadLeft(6, '0')));
                    mydataBytes.AddRange(string2Bytes(senderClient.VMSScheduleToBeSent.endTime.PadLeft(6, '0')));
                    break;
                case commandTypeEnum.READ_SCHEDULE:
                    mydataBytes.AddRange(string2Bytes(senderClient.scheduleSlotToBeRead.ToString().PadLeft(2, '0')));
                    break;
                case commandTypeEnum.VMS_ON_OF:
                    // The on/off flag goes out as a single "1" or "0".
                    int on_of=0;
                    if (senderClient.vmsOnOffToBeSent)
                    {
                        on_of = 1;
                    }
                    else
                    {
                        on_of = 0;
                    }
                    mydataBytes.AddRange(string2Bytes(on_of.ToString()));
                    break;
                case commandTypeEnum.READ_FRAME:
                    // Message number in 3 digits, followed by frame number in 2.
                    mydataBytes.AddRange(string2Bytes(senderClient.messageNumberToRead.ToString().PadLeft(3, '0')));
                    mydataBytes.AddRange(string2Bytes(senderClient.frameNumberToRead.ToString().PadLeft(2, '0')));
                    break;
                case commandTypeEnum.SETMESSAGE:
                    mydataBytes.AddRange(string2Bytes(senderClient.messageNumberToBeSet.ToString().PadLeft(3, '0')));
                    break;
                case commandTypeEnum.VERSION_REQUEST:
                    break;
                case commandTypeEnum.UNKNOWN:
                    break;
                case commandTypeEnum.STATUS_REQUEST:
                    break;

            }




            // creating command data
            myCommandBytes.AddRange(string2Bytes( STX + dataString + command_type.PadLeft(2,'0') + vmsIMEI)) ;

            if (mydataBytes.Count >0)
            {
                myCommandBytes.AddRange(mydataBytes);
            }

            // calculating and adding the CRC value to the command
            int crcCheck = 0;
            // The checksum sums every byte from STX to the end of the payload and keeps the last
            // two hex digits: bytes summing to 419 give "1A3", so "A3" is appended before ETX.
            foreach (byte c in myCommandBytes)
            {
                crcCheck += c;
            }
            // a simple parity check type I mean to take last two bytes of the HEXA value
             CRC = crcCheck.ToString("X").Substring((crcCheck.ToString("X").Length-2));

            myCommandBytes.AddRange( string2Bytes( CRC + ETX));

            return myCommandBytes.ToArray();
        }

        /// <summary>
        /// Recomputes the checksum of a received packet the same way getCommandByteData makes it,
        /// over everything except the last three characters, which are the two checksum digits and
        /// ETX.
        /// </summary>
        private string getCRC(string completeDataString)
        {
            int crcCheck = 0;
            foreach (byte c in string2Bytes(completeDataString.Substring(0,(completeDataString.Length-3))))
            {
                crcCheck += c;
            }
            // a simple parity check type I mean to take last two bytes of the HEXA value
            return crcCheck.ToString("X").Substring((crcCheck.ToString("X").Length - 2));


        }

        /// <summary>
        /// The same packet as getCommandByteData, decoded back to characters through ASCII.
        /// </summary>
        public char [] getCommandCharData(commandTypeEnum commandType, VMSClient senderClient)
        {
            
            return bytes2CharArray(getCommandByteData(commandType, senderClient));
        }

        /// <summary>
        /// The same packet as a string; ASCII decoding turns any frame byte above 127 into '?'.
        /// </summary>
        public string getCommandStringData(commandTypeEnum commandType, VMSClient senderClient)
        {

            return bytes2String(getCommandByteData(commandType, senderClient));
        }


        

        /// <summary>
        /// Returns the reply's command type and fills listOfData with its fields. It returns
        /// UNKNOWN with an empty list when the packet is too short, badly framed, fails the
        /// checksum, names another IMEI or carries an unhandled code. Payload fields are read at
        /// fixed offsets starting at 19, right after the padded IMEI. A packet that gets past the
        /// IMEI check overwrites recieverClient.sequenceNumber.
        /// </summary>
        public commandTypeEnum checkStringCommandType(String dataString, VMSClient recieverClient, out List<string> listOfData)
        {
            // recievedCommand
            // this method checks for commandtype, number of frames, checksum and reposition if neccesary.
            // data string components, is a string that consist of STX + command_sequence_number + command_type + IMEI + command_content + checksum + ETX at least
            //its all being built with ascii characters
            //              STX = 0x02
            //              command_sequence_number = one character
            //              command_type = two digits, see commandTypeEnum
            //              IMEI = [0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9][0-9]
            //              ETX = 0x03

            listOfData = new List<string>();
            // copying the first occurence of data
            var newString = "";
            // isTitled turns on at the first STX, so characters before it are dropped.
            var isTitled = false;
            var validChecksum = false;

            string checkSum = null;
            string extractedSequence = null;

            // A two-character input is read as a bare reply rather than a packet: 0x06 first gives
            // ACK, and 0x15 first gives NACK with the second byte's value in decimal as data (the
            // character '5' gives "53"). Anything else gives UNKNOWN.
            if ((dataString.Length == 2))// checking for ACK or NACK on first, to avoid confusion with frame data
            {

                var myBytes = string2Bytes(dataString);
                if (myBytes[0] == 0x06 ) // looking for ACK in data
                {
                    return commandTypeEnum.ACK;
                }
                else if (myBytes[0] == 0x15 )
                {
                    listOfData.Add (myBytes[1].ToString());
                    return commandTypeEnum.NACK;

                }
                else
                    return commandTypeEnum.UNKNOWN;

            }

            // reset repetitiveness of the reading
            var multipleFounds = false;
            

            // Copies from the first STX up to the first ETX. When the code at offsets 2-3 is
            // READ_FRAME, an ETX byte inside picture data must not end the copy, so for that type
            // collection stops only at an ETX once more than 1057 characters are held, or else at
            // the end of the input.
            foreach (char c in dataString) // filtering the recieved data
            {
                if (c == STX[0])
                {
                    isTitled = true;
                }

                if (isTitled)
                {
                    newString += c;
                }
                //ignore other data received until recieved the entire packet
                if (newString.Length == 4)
                {
                    // Runs once, when STX, the sequence character and both code digits are in; a
                    // non-numeric code parses as 0 and falls to default. Only READ_FRAME changes
                    // anything here.
                    short.TryParse(newString.Substring(2, 2), out short typeCode);
                    switch (typeCode)
                    {
                        case (int)commandTypeEnum.VERSION_REQUEST:
                            break;
                        case (int)commandTypeEnum.READ_FRAME:
                            multipleFounds = true;
                            break;
                        case (int)commandTypeEnum.STATUS_REQUEST:
                       
                            break;
                        case (int)commandTypeEnum.WRITE_FRAME:
                            break;
                        case (int)commandTypeEnum.WRITE_SCHEDULE:
                            break;
                        case (int)commandTypeEnum.READ_SCHEDULE:
                            break;
                        case (int)commandTypeEnum.VMS_ON_OF:
                            break;
                        case (int)commandTypeEnum.SOFT_RESET:
                            break;
                        case (int)commandTypeEnum.GPS_REQUEST:
                            break;
                        case (int)commandTypeEnum.UNLOCK:
                            break;
                        case (int)commandTypeEnum.SETMESSAGE:
                            break;
                        default:
                            break;
                    }
                }
                if (c == ETX[0])
                {
                    if (!multipleFounds)
                    {
                        isTitled = false;
                        break;
                    }
                    else if (newString.Length > 1057)
                    {
                        isTitled = false;
                        break;
                    }
                    
                }
                
            }

            // Anything under 20 characters is rejected, including input that has no STX at all.
            if (newString.Length < 20)
                return commandTypeEnum.UNKNOWN;

            string startChar = newString.Substring(0,1);
            string endChar = newString.Substring((newString.Length-1), 1);

            // The copy must begin with STX and end with ETX, so a READ_FRAME copy that reaches the
            // end of the input without a final ETX fails here.
            if ((startChar!=STX)||(endChar!=ETX))
                return commandTypeEnum.UNKNOWN;


            checkSum = newString.Substring((newString.Length - 3), 2);
            
            // A mismatch between getCRC and the two hex digits just before ETX rejects the packet.
            if (checkSum != getCRC(newString))
                return commandTypeEnum.UNKNOWN;

            
          // The sequence number is taken as the single character at offset 1.
          extractedSequence = newString.Substring(1, 1);
            var commandType = newString.Substring(2, 2);

            var recievedIMEI = newString.Substring(4, length_imei);
            // The IMEI field is compared with the client's IMEI padded the same way as when
            // sending.
            if (recievedIMEI != recieverClient.VMS_IMEI.PadLeft(length_imei,' '))
                return commandTypeEnum.UNKNOWN;
                
            // A non-digit at offset 1 makes Convert.ToInt32 throw FormatException instead of
            // returning UNKNOWN.
            recieverClient.sequenceNumber = Convert.ToInt32(extractedSequence); // reposioning the sequence number from recieved command
            
            listOfData.Clear();
            // The two code digits are parsed as decimal, matching how getCommandByteData writes
            // them, so "10" selects GPS_REQUEST.
            switch (Convert.ToInt16(commandType))
            { 
                       
                // Same 36-character layout that WRITE_SCHEDULE sends: slot, message, weekdays,
                // start date, start time, end date and end time.
                case (int)commandTypeEnum.WRITE_SCHEDULE:
                    listOfData.Add(newString.Substring(19, 2));
                    listOfData.Add(newString.Substring(21, 3));
                    listOfData.Add(newString.Substring(24, 7));
                    listOfData.Add(newString.Substring(31, 6));
                    listOfData.Add(newString.Substring(37, 6));
                    listOfData.Add(newString.Substring(43, 6));
                    listOfData.Add(newString.Substring(49, 6)); 
                    return (commandTypeEnum.WRITE_SCHEDULE);
                case (int)commandTypeEnum.READ_SCHEDULE:
                    listOfData.Add(newString.Substring(19, 2));
                    listOfData.Add(newString.Substring(21, 3));
                    listOfData.Add(newString.Substring(24, 7));
                    listOfData.Add(newString.Substring(31, 6));
                    listOfData.Add(newString.Substring(37, 6));
                    listOfData.Add(newString.Substring(43, 6));
                    listOfData.Add(newString.Substring(49, 6));
                    // READ_SCHEDULE carries one more 2-character field after the seven schedule
                    // fields.
                    listOfData.Add(newString.Substring(55, 2));
                    return commandTypeEnum.READ_SCHEDULE;
                    
                case (int)commandTypeEnum.VMS_ON_OF:
                    listOfData.Add(newString.Substring(19, 1));
                    return commandTypeEnum.VMS_ON_OF;
                    
                // Three 2-character fields, kept as raw text.
                case (int)commandTypeEnum.COMMANDERROR:
                    listOfData.Add(newString.Substring(19, 2));
                    listOfData.Add(newString.Substring(21, 2));
                    listOfData.Add(newString.Substring(23, 2));
                    return commandTypeEnum.COMMANDERROR;

                case (int)commandTypeEnum.UNLOCK:
                {
                    var password = newString.Substring(19, 20);
                    // Character 39, just past the 20-character password field, reports the result,
                    // and only "1" counts as VALID.
                    if (newString.Substring(39, 1) == "1")
                    {
                        listOfData.Add("VALID");
                    }
                    else
                    {
                        listOfData.Add("INVALID");
                    }
                    return commandTypeEnum.UNLOCK;
                    }
                case (int)commandTypeEnum.STATUS_REQUEST:
                    // Battery is rebuilt as a decimal from four digits, e.g. "1234" gives
                    // "BATTERY:12.34"; the other fields are copied as raw text behind labels.
                    listOfData.Add("BATTERY:" + (newString.Substring(19, 2) + "." + newString.Substring(21, 2)));
                    listOfData.Add("LIGHT SENSOR:" + newString.Substring(23, 3));
                    listOfData.Add("CURRENT MESSAGE:" + newString.Substring(26, 3));
                    listOfData.Add("NUMBER OF MESSAGES:"+ newString.Substring(29, 3));
                    listOfData.Add("NUMBER OF SCHEDULES:"+ newString.Substring(32, 2));
                    listOfData.Add("CURRENT TIME:"+ newString.Substring(34, 6));
                    listOfData.Add("CURRENT DATE:"+ newString.Substring(40, 6));
                    listOfData.Add("STATUS:"+ newString.Substring(46, 1));
                    return commandTypeEnum.STATUS_REQUEST;
                case (int)commandTypeEnum.VERSION_REQUEST:
                    // Character 19 selects the processor label, and characters 20-23 give the
                    // version, e.g. "0105" gives "SOFTWARE VERSION:01.05".
                    if (newString.Substring(19, 1) == "1")
                    {
                        listOfData.Add("PROCESSOR:HW_CFV1");
                    }
                    else
                    {
                        listOfData.Add("PROCESSOR:ARM Cortex");
                    }
                    listOfData.Add("SOFTWARE VERSION:" + newString.Substring(20, 2)+"."+ newString.Substring(22, 2));
                    return commandTypeEnum.VERSION_REQUEST;
                case (int)commandTypeEnum.GPS_REQUEST:
                    // Time and date are six digits each, split into pairs joined by '-', followed
                    // by latitude and longitude of 10 characters each.
                    listOfData.Add("GPS TIME:" + newString.Substring(19, 2) + "-" + newString.Substring(21, 2) + "-" + newString.Substring(23, 2));
                    listOfData.Add("GPS DATE:" + newString.Substring(25, 2) + "-" + newString.Substring(27, 2) + "-" + newString.Substring(29, 2));
                    listOfData.Add("LATITUDE:" + newString.Substring(31, 10));
                    listOfData.Add("LONGITUDE:" + newString.Substring(41, 10));

                    return commandTypeEnum.GPS_REQUEST;
                    case (int)commandTypeEnum.WRITE_FRAME:
                        // Integer conversion strips zero padding, e.g. "007" becomes "7";
                        // non-digits throw FormatException.
                        listOfData.Add(Convert.ToInt32(newString.Substring(19, 3)).ToString());
                        listOfData.Add(Convert.ToInt32(newString.Substring(22, 2)).ToString() );
                        listOfData.Add(Convert.ToInt32(newString.Substring(24, 2)).ToString() );
                        return commandTypeEnum.WRITE_FRAME;
                    case (int)commandTypeEnum.READ_FRAME:
                        listOfData.Add(Convert.ToInt32(newString.Substring(19, 3)).ToString()); // messagenumber 
                        listOfData.Add(Convert.ToInt32(newString.Substring(22, 3)).ToString());// frame amount of the message
                        listOfData.Add(Convert.ToInt32(newString.Substring(25, 2)).ToString());// current frame
                        listOfData.Add(Convert.ToInt32(newString.Substring(27, 2)).ToString());// iteration step checked in client
                        listOfData.Add(Convert.ToInt32(newString.Substring(29, 3)).ToString());// width of picture
                        // Picture bytes run from offset 32 up to the checksum: length minus 35
                        // leaves out those 32 leading characters and the three trailing ones. They
                        // are added only when the width is above zero, so the list holds five or
                        // six entries.
                        if (Convert.ToInt32(newString.Substring(29, 3)) > 0)
                        { 
                            listOfData.Add(newString.Substring(32, (newString.Length -35) )); // bytes stream of the picture portion
                        }
                        return commandTypeEnum.READ_FRAME;
                    case (int)commandTypeEnum.SETMESSAGE:
                        listOfData.Add(Convert.ToInt32(newString.Substring(19, 3)).ToString());// message number
                        return commandTypeEnum.SETMESSAGE;
                    // Any other code yields UNKNOWN with an empty list, though the sequence number
                    // has already been taken from the packet.
                    default:
                        return commandTypeEnum.UNKNOWN;
                       
                

            }
           
            
            
        }


        public char[] bytes2CharArray(byte[] bytesArray )
        {
            return Encoding.ASCII.GetString(bytesArray).ToCharArray();

        }

        public byte[] string2Bytes(String someString)
        {
            // Each character maps to one byte, and characters above 127 become '?'.
            return Encoding.ASCII.GetBytes(someString);

        }
        public String bytes2String(byte[] someBytes)
        {
            return Encoding.ASCII.GetString(someBytes);
        }

    }


}
