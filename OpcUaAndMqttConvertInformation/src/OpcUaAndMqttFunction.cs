/*
 * Builds the text names that tie Modbus points to OPC UA nodes and MQTT topics, and converts
 * between the code tables those names use. All methods are stateless and only compose strings or
 * map one value to another. Most names start from a Modbus function code ("0x", "1x", "3x" or
 * "4x") and turn it into a word (DO, DI, AI, AO) or a register narrative. That word or narrative
 * is then joined with "M" plus the communication format, "No." plus a key, the module name and the
 * variable name. Input that matches no case gives an empty string, or 0 or "9999", instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OpcUaAndMqttConvertInformation
{
    public class OpcUaAndMqttFunction
    {
        /// <summary>
        /// Example: ("TCP", "1", "Pump", "Speed", "4x") gives "MTCP_No.1_Pump_AO.Speed". An unknown
        /// function code leaves the word empty, giving "MTCP_No.1_Pump_.Speed".
        /// </summary>
        public String IOVariableID(String CommunicationFormat,String KeyNumber,String MoudleName,String VariableName,String FunctionCode) 
        {
            //FunctionCode->FunctionWord
            String FunctionWord = FunctionToWord(FunctionCode);
            //M + CommunicationFormat + "_No." + KeyNumber + "_" + MoudleName + "_" + FunctionWord + "." + VariableName
            String CaP_Name = "M"+CommunicationFormat + "_No." + KeyNumber + "_" + MoudleName + "_" + FunctionWord +"."+VariableName;
            return CaP_Name;
        }

        /// <summary>
        /// Only coils ("0x") and holding registers ("4x") get a subscribe topic; any other code
        /// returns an empty string. Example: ("RTU", "Pump", "Speed", _, "2", "0x") gives
        /// "/MRTU_No.2_Pump/Coil_Status/Speed/Subscribe".
        /// </summary>
        public String Mqtt_SubscribeTopicTextCombination(String CommunicationFormat, String ModuleName, String VariableName, String DataType, String index, String FunctionCode) 
        {
            String SubscribeTopicText = "";
            if(FunctionCode=="0x" || FunctionCode == "4x")
            {

            String Subscribe_Publish = "Subscribe";
            String Protocol = "M"+CommunicationFormat;
            String Key = "No."+index;
            String FunctionNarrative = FunctionToTextNarrative(FunctionCode);
            
            SubscribeTopicText = "/"+ Protocol + "_" + Key + "_" + ModuleName +"/"+FunctionNarrative + "/" + VariableName + "/" + Subscribe_Publish;
            }
            return SubscribeTopicText;
        }

        /// <summary>
        /// Unlike the subscribe variant, this builds a topic for every code. An unknown code leaves
        /// an empty narrative segment, as in "/MTCP_No.1_Pump//Speed/Publish".
        /// </summary>
        public String Mqtt_PublishTopicTextCombination(String CommunicationFormat, String ModuleName, String VariableName, String DataType, String index, String FunctionCode) 
        {
            String PublishTopicText = "";

            String Subscribe_Publish = "Publish";
            String Protocol = "M"+CommunicationFormat;
            String Key = "No."+index;
            String FunctionNarrative = FunctionToTextNarrative(FunctionCode);
            
            PublishTopicText = "/"+ Protocol + "_" + Key + "_" + ModuleName +"/"+ FunctionNarrative + "/" + VariableName + "/" + Subscribe_Publish;
            
            return PublishTopicText;
        }

        /// <summary>
        /// Example: ("AO", "Int16", 5) gives "AO-Int16-5"; the address is written with the current
        /// culture's integer format.
        /// </summary>
        public String FunctionCodeDataTypeAddressCombination(String FunctionWord, String DataType, int Address)
        {
            //FunctionWord + "-" + DataType + "-" + Address
            String NomenclatureCombination = FunctionWord + "-" + DataType + "-" + Address.ToString();
            return NomenclatureCombination;
        }

       
        /// <summary>
        /// FunctionCodeToNarrative
        /// </summary>
        /// <param name="FunctionCode"></param>
        /// <returns></returns>
        public String FunctionToTextNarrative(String FunctionCode) 
        {
            String DescriptiveTerm = "";
            // The match is exact and case-sensitive, so "0X" or a null code matches nothing and
            // the method returns the empty string.
            switch(FunctionCode)
            {
                case "0x":
                    DescriptiveTerm="Coil_Status";
                    break;
                case "1x":
                    DescriptiveTerm="Input_Status";
                    break;
                case "3x":
                    DescriptiveTerm="Input_Registers";
                    break;
                case "4x":
                    DescriptiveTerm="Holding_Registers";
                    break;
            }
            return DescriptiveTerm;
        }

         /// <summary>
        ///  Function Code -> Function Word
        /// </summary>
        /// <param name="FunctionCode"></param>
        /// <returns></returns>
        public String FunctionToWord(String FunctionCode)
        {
            String FunctionWord="";
            // IOVariableID, OPCUA_ScalingAndBitwise, OPCUA_NameId and OPCUA_BitwiseNameId all take
            // their function segment from here, so an unknown code leaves that segment empty in
            // each of them.
            switch (FunctionCode)
            {
                case "0x":
                    FunctionWord = $"DO";
                    break;
                case "1x":
                    FunctionWord = $"DI";
                    break;
                case "3x":
                    FunctionWord = $"AI";
                    break;
                case "4x":
                    FunctionWord = $"AO";
                    break;
            }
            return FunctionWord;
        }
        /// <summary>
        /// Function Code -> Function Number
        /// </summary>
        /// <param name="FunctionCode"></param>
        /// <returns></returns>
        public int FunctionToNumber(String FunctionCode)
        {
            int FunctionNumber = 0;
            // Registers are numbered in the opposite order to their codes: "3x" gives 4 and "4x"
            // gives 3. This matches ModbusGroupNumberToFunction, so the two methods undo each
            // other for the four known codes. Unknown codes give 0.
            switch (FunctionCode)
            {
                case "0x":
                    FunctionNumber = 1;
                    break;
                case "1x":
                    FunctionNumber = 2;
                    break;
                case "3x":
                    FunctionNumber = 4;
                    break;
                case "4x":
                    FunctionNumber = 3;
                    break;
            }
            return FunctionNumber;
        }
        
        public bool TextToBollinger(String Text)
        {
            bool result = false;
            // Only these six exact spellings are recognised. Any other text, such as "tRUE", "1"
            // or null, falls through and returns false, the same as the false cases.
            switch (Text)
            {
                case "TRUE":
                case "True":
                case "true":
                    result = true;
                    break;
                case "FALSE":
                case "False":
                case "false":
                    result = false;
                    break;
            }
            return result;
        }

        public String FunctionNarrativeToNumber(String Narrative)
        {
            String FunctionNumber = "";
            // This numbering differs from FunctionToNumber: Input_Status maps to "0" and
            // Coil_Status to "1". Names that match no case return the empty string.
            switch (Narrative)
            {
                case "Coil_Status":
                    FunctionNumber = "1";
                    break;
                case "Input_Status":
                    FunctionNumber = "0";
                    break;
                case "Input_Registers":
                    FunctionNumber = "2";
                    break;
                case "Holding_Registers":
                    FunctionNumber = "3";
                    break;
            }
            return FunctionNumber;
        }

        /// <summary>
        /// FunctionCode Into Access
        /// </summary>
        /// <param name="FunctionCode"></param>
        /// <returns></returns>
        public String FuntionCodeToAccess(String FunctionCode)
        {
            String Access = "";
            // The writable kinds, coils and holding registers, map to "2". The read-only kinds,
            // discrete inputs and input registers, map to "0".
            switch(FunctionCode)
            {
                case "0x":
                case "4x":
                {
                    Access = "2";
                    break;
                }
                case "1x":
                case "3x":
                {
                    Access = "0";
                    break;
                }
            }
            return Access;
        }

        /// <summary>
        /// FunctionCode Into Propert
        /// </summary>
        /// <param name="FunctionCode"></param>
        /// <returns></returns>
        public String GetProperty(String FunctionCode)
        {
            String PropertyText = "";
            // The switch matches function words (DI, AI, DO, AO), not raw codes. Passing "0x" or
            // "4x" therefore returns the empty string.
            switch(FunctionCode)
            {
                case "DI":
                case "AI":
                {
                    PropertyText = "1";
                    break;
                }
                case "DO":
                case "AO":
                {
                    PropertyText = "3";
                    break;
                }
            }
            return PropertyText;
        }

        public String CommunicationFormatToSerialOrEthernetType(String CommunicationFormat)
        {
            String Letter = "";
            // Both serial framings, RTU and ASCII, collapse to "Serial". The match is
            // case-sensitive, so "tcp" returns the empty string.
            switch(CommunicationFormat)
            {
                case "RTU":
                case "ASCII":
                    Letter = "Serial";
                    break;
                case "TCP":
                    Letter = "Ethernet";
                    break;
            }
            return Letter;
        }

        public String CommunicationFormatToProtocolTypeNumber(String CommunicationFormat)
        {
            String Letter = "";
            switch(CommunicationFormat)
            {
                case "RTU":
                    Letter = "0";
                    break;
                case "TCP":
                    Letter = "1";
                    break;
                case "ASCII":
                    Letter = "2";
                    break;
            }
            return Letter;
        }

        public String ParityReturnLetter(String Parity)
        {
            String Letter = "";
            // The matches are case-insensitive substrings, tried in the order None, Odd, Even, and
            // the first hit wins. For example "Parity_Even" gives "E". A null argument throws
            // NullReferenceException.
            if(Parity.IndexOf("None", StringComparison.OrdinalIgnoreCase)>=0)
            {
                Letter = "N";
            }
            else if(Parity.IndexOf("Odd", StringComparison.OrdinalIgnoreCase)>=0)
            {
                Letter = "O";
            }
            else if(Parity.IndexOf("Even", StringComparison.OrdinalIgnoreCase)>=0)
            {
                Letter = "E";
            }
            return Letter;
        }

        public String BoolStringToIntString(String Text)
        {
            String IntString = "";
            // "True" is tested first, so text containing both words, such as "TrueOrFalse", gives
            // "1". Text with neither gives the empty string.
            if(Text.IndexOf("True", StringComparison.OrdinalIgnoreCase)>=0)
            {
                IntString = "1";
            }else if(Text.IndexOf("False", StringComparison.OrdinalIgnoreCase)>=0)
            {
                IntString = "0";
            }
            return IntString;
        }

        /// <summary>
        /// Get String Includes
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="FindSource"></param>
        /// <returns></returns>
        public String GetListString(List<String> Data,String FindSource)
        {
            String ListString="";
            // Each entry is split on '$' and kept only if one whole segment equals FindSource
            // exactly, with case counted. A partial match inside a segment does not count.
            var result = Data.Where(s =>
            {
                var parts = s.Split('$');
                return parts.Contains(FindSource);
            })
            .ToList(); //Must list for iteration

            // The loop keeps overwriting, so the last match is returned. Example: Data ["a$b",
            // "c$b"] with FindSource "b" gives "c$b". With no match the result is the empty
            // string.
            foreach (var element in result)
            {
                ListString = element;
            }
            String retVal = ListString;
            return retVal;
        }

        /// <summary>
        /// Get ModbusGroupNumber To FunctionGroup
        /// This function returns the remainder of the Modbus group number divided by 1,000,000.
        /// </summary>
        /// <param name="ModbusGroupNumber"></param>
        /// <returns></returns>
        public int ModbusGroupNumberToFunctionGroup(int ModbusGroupNumber)
        {
            // The value packs the function kind in the millions and the group in the lower six
            // digits. Example: 3000015 gives 15. For a negative input, C#'s % keeps the sign, so
            // the result is negative too.
            int FunctionGroup = ModbusGroupNumber % 1000000;
            return FunctionGroup;
        }

        /// <summary>
        /// Get ModbusGroupNumber To Function
        /// This function converts the Modbus group number into a function code by dividing by 1,000,000.
        /// </summary>
        /// <param name="ModbusGroupNumber"></param>
        /// <returns></returns>
        public String ModbusGroupNumberToFunction(int ModbusGroupNumber)
        {
            // Integer division drops the low six digits. Example: 3000015 / 1000000 = 3, which
            // maps to "4x". Values under 1,000,000, or whose millions digit is above 4, return the
            // empty string.
            int FunctionGrade = ModbusGroupNumber / 1000000;
            String Functoin = "";
            switch (FunctionGrade)
            {
                case 1:
                    Functoin = "0x";
                    break;
                case 2:
                    Functoin = "1x";
                    break;
                case 3:
                    Functoin = "4x";
                    break;
                case 4:
                    Functoin = "3x";
                    break;
            }
            return Functoin;
        }

        public String OPCUA_ScalingAndBitwise(String ScalingAndBitwise,String CommunicationFormat,String ModuleName,String VariableName,String KeyNumber,String FunctionCode)
        {
            String RetString = "";
            String Combined1 = "M" + CommunicationFormat;
            String Combined2 = "No." + KeyNumber;
            String Combined3 = FunctionToWord(FunctionCode);
            // The ScalingAndBitwise value appears twice, once as the end of the object name and
            // once as a prefix of the variable. Example: ("S", "TCP", "Pump", "Speed", "1", "4x")
            // gives "MTCP_No.1_Pump_AO_S.S_Speed".
            RetString = Combined1 + "_" + Combined2 + "_" + ModuleName + "_" + Combined3 + "_"+ ScalingAndBitwise + "." + ScalingAndBitwise + "_" + VariableName;
            return RetString;
        }

         /// <summary>
         /// Gives the same shape as IOVariableID but takes its arguments in a different order. The
         /// module comes before the variable, and the key is passed as index.
         /// </summary>
         public String OPCUA_NameId(String CommunicationFormat,String ModuleName,String VariableName,String index,String FunctionCode)
         {
              String RetString = "";
            String Combined1 = "M" + CommunicationFormat;
            String Combined2 = "No." + index;
            String Combined3 = FunctionToWord(FunctionCode);
            RetString = Combined1 + "_" + Combined2 + "_" + ModuleName + "_" + Combined3  + "." + VariableName ;
            return RetString;
         }

         public String OPCUA_BitwiseNameId(String CommunicationFormat,String index,String ModuleName,String BitwiseName,String FunctionCode)
         {
            String RetString="";
            String Combined1 = "M" + CommunicationFormat;
            String Combined2 = "No." + index;
            String Combined3 = FunctionToWord(FunctionCode);
            // The literal "_Bitwise." fixes the group name. Example: ("TCP", "1", "Pump", "Bit0",
            // "0x") gives "MTCP_No.1_Pump_DO_Bitwise.Bit0".
            RetString = Combined1 + "_" + Combined2 + "_" + ModuleName + "_" + Combined3 + "_Bitwise."+ BitwiseName;
            return RetString;
         }

        /// <summary>
        /// Function Word To Output And Input
        /// </summary>
        /// <param name="FunctionWord"></param>
        /// <returns></returns>
        public String FunctionWordToOutputAndInput(String FunctionWord)
        {
            String SpecificAttributeSelection = "";
            // Both output words, DO and AO, map to "OutputData", and both input words, DI and AI,
            // map to "InputData". Anything else returns the empty string.
            switch(FunctionWord)
            {
                case "DO":
                    SpecificAttributeSelection = "OutputData";
                    break;
                case "DI":
                    SpecificAttributeSelection = "InputData";
                    break;
                case "AO":
                    SpecificAttributeSelection = "OutputData";
                    break;
                case "AI":
                    SpecificAttributeSelection = "InputData";
                    break;
            }
            return SpecificAttributeSelection;
        }

        /// <summary>
        /// Scaling And Bitwise OpcUa NodeId
        /// </summary>
        /// <param name="Protocol"></param>
        /// <param name="Key"></param>
        /// <param name="ModuleName"></param>
        /// <param name="FunctionNarrative"></param>
        /// <param name="ScalingVariableName"></param>
        /// <param name="ScalingAndBitwise"></param>
        /// <returns></returns>
        public String ScalingAndBitwiseOpcUaNodeId(String Protocol,String Key,String ModuleName,String FunctionNarrative,String ScalingVariableName,String ScalingAndBitwise)
        {
            String OpcUA_NodeId ="";
            // This uses the OPC UA text form of a string node id in namespace index 2. The
            // trailing "M" joins straight onto Protocol.
            String ScalingPrefix ="ns=2;s=M";
            // Unlike the names built above, the narrative follows the module after a "." rather
            // than "_". Example: ("TCP", "1", "Pump", "Holding_Registers", "Speed", "S") gives
            // "ns=2;s=MTCP_No.1_Pump.Holding_Registers_S.Speed".
            OpcUA_NodeId = ScalingPrefix + Protocol + "_No."+ Key + "_" + ModuleName + "." + FunctionNarrative + "_"+ ScalingAndBitwise + "." + ScalingVariableName;
            return OpcUA_NodeId;
        }

        public String OpcUaNodeId(String Protocol,String Key,String ModuleName,String FunctionNarrative,String VariableName)
        {
            String OpcUA_NodeId ="";
            String Prefix ="ns=2;s=M";
            // Example: ("TCP", "1", "Pump", "Holding_Registers", "Speed") gives
            // "ns=2;s=MTCP_No.1_Pump.Holding_Registers.Speed".
            OpcUA_NodeId = Prefix + Protocol + "_No."+ Key + "_" + ModuleName + "." + FunctionNarrative + "." + VariableName;
            return OpcUA_NodeId;
        }

        public String DataTypeToStringNumber(String DataType)
        {
            String OPCUA_NodeId_Number_Class = "";
            // The codes 1 to 13 follow the OPC UA built-in data type numbering, from Boolean = 1
            // to DateTime = 13. Every test is a case-insensitive substring match, so the order of
            // the branches decides the result. "Uint8" contains "Int8", "Unsigned Short" contains
            // "Short", and "Float64" contains "Float", so each more specific name must be tested
            // before the shorter one. The same holds for "Unsigned Long Long", then "Unsigned
            // Long", then "Long Long", then "Long". A null DataType throws NullReferenceException.
            if (DataType.IndexOf("Bool", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                OPCUA_NodeId_Number_Class = "1";
            }else if(DataType.IndexOf("Uint8", StringComparison.OrdinalIgnoreCase) >= 0 || DataType.IndexOf("UByte", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                OPCUA_NodeId_Number_Class = "3";
            }else if(DataType.IndexOf("Int8", StringComparison.OrdinalIgnoreCase) >= 0 || DataType.IndexOf("Byte", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                OPCUA_NodeId_Number_Class = "2";
            }else if(DataType.IndexOf("Uint16", StringComparison.OrdinalIgnoreCase) >= 0 || DataType.IndexOf("Unsigned Short", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                OPCUA_NodeId_Number_Class = "5";
            }else if(DataType.IndexOf("Int16", StringComparison.OrdinalIgnoreCase) >= 0 || DataType.IndexOf("Short", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                OPCUA_NodeId_Number_Class = "4";
            }else if(DataType.IndexOf("Uint64", StringComparison.OrdinalIgnoreCase) >= 0 || DataType.IndexOf("Unsigned Long Long", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                OPCUA_NodeId_Number_Class = "9";
            }else if(DataType.IndexOf("Uint32", StringComparison.OrdinalIgnoreCase) >= 0 || DataType.IndexOf("Unsigned Long", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                OPCUA_NodeId_Number_Class = "7";
            }else if(DataType.IndexOf("Int64", StringComparison.OrdinalIgnoreCase) >= 0 || DataType.IndexOf("Long Long", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                OPCUA_NodeId_Number_Class = "8";
            }else if(DataType.IndexOf("Int32", StringComparison.OrdinalIgnoreCase) >= 0 || DataType.IndexOf("Long", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                OPCUA_NodeId_Number_Class = "6";
            }else if(DataType.IndexOf("Float64", StringComparison.OrdinalIgnoreCase) >= 0 || DataType.IndexOf("Double", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                OPCUA_NodeId_Number_Class = "11";
            }else if(DataType.IndexOf("Float32", StringComparison.OrdinalIgnoreCase) >= 0 || DataType.IndexOf("Float", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                OPCUA_NodeId_Number_Class = "10";
            }else if(DataType.IndexOf("String", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                OPCUA_NodeId_Number_Class = "12";
            }else if(DataType.IndexOf("DateTime", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                OPCUA_NodeId_Number_Class = "13";
            }else
            {
                // Any type name that matches none of the patterns above gets "9999".
                OPCUA_NodeId_Number_Class = "9999";
            }
            return OPCUA_NodeId_Number_Class;
        }
        
    }
}
