using OpcUaAndMqttConvertInformation;
using Xunit;

namespace Tests
{
    public class NameBuilderTests
    {
        private readonly OpcUaAndMqttFunction names = new OpcUaAndMqttFunction();

        [Fact]
        public void FunctionCodesMapToWordsAndNumbersWithThreeAndFourSwapped()
        {
            Assert.Equal("AO", names.FunctionToWord("4x"));
            Assert.Equal(3, names.FunctionToNumber("4x"));
            Assert.Equal(4, names.FunctionToNumber("3x"));
            Assert.Equal("4x", names.ModbusGroupNumberToFunction(3001234));
            Assert.Equal(1234, names.ModbusGroupNumberToFunctionGroup(3001234));
            Assert.Equal("", names.FunctionToWord("9x"));
        }

        [Fact]
        public void TopicsAreBuiltOnlyForWritableCodesWhenSubscribing()
        {
            Assert.Equal("/MRTU_No.1_Mod/Holding_Registers/Var/Subscribe",
                names.Mqtt_SubscribeTopicTextCombination("RTU", "Mod", "Var", "Int16", "1", "4x"));
            Assert.Equal("", names.Mqtt_SubscribeTopicTextCombination("RTU", "Mod", "Var", "Int16", "1", "3x"));
            Assert.Equal("/MRTU_No.1_Mod/Input_Registers/Var/Publish",
                names.Mqtt_PublishTopicTextCombination("RTU", "Mod", "Var", "Int16", "1", "3x"));
        }

        [Fact]
        public void NodeIdsAndVariableIdsJoinTheirParts()
        {
            Assert.Equal("MTCP_No.2_Mod_AI.Temp", names.IOVariableID("TCP", "2", "Mod", "Temp", "3x"));
            Assert.Equal("ns=2;s=MTCP_No.2_Mod.Input_Registers.Temp",
                names.OpcUaNodeId("TCP", "2", "Mod", "Input_Registers", "Temp"));
            Assert.Equal("MTCP_No.2_Mod_AI_Scaling.Scaling_Temp",
                names.OPCUA_ScalingAndBitwise("Scaling", "TCP", "Mod", "Temp", "2", "3x"));
            Assert.Equal("a$b", names.GetListString(new System.Collections.Generic.List<string> { "ab$c", "a$b" }, "b"));
        }
    }
}
