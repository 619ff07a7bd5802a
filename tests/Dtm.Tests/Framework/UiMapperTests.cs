/*
 * Checks that the UI mapper carries a parameter's value and state out to a ParameterUiInfo, and
 * carries an edited value back into the working copy. Each ParameterUiInfo goes through a data
 * contract round trip on the way, as a UI message would. The single test reads Damping, writes a
 * good value, then writes a bad one and reads the state again.
 */
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using Dtm.Tests.Parameter;
using Fdt;
using SydaRio.DtmManager.DtmUiMessages;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.Types;
using SydaRio.DtmManager.ParameterExposure;
using SydaRio.DtmManager.UserManagement;
using Xunit;

namespace Dtm.Tests.Framework
{
    public class UiMapperTests
    {
        /// <summary>
        /// Writes the value with a DataContractSerializer of its static type T and reads it back
        /// from the start of the stream. State that the contract does not carry comes back at its
        /// default, so the asserts see only what would survive the trip to the UI.
        /// </summary>
        private static T RoundTrip<T>(T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, value);
            stream.Position = 0;
            return (T)serializer.ReadObject(stream);
        }

        [Fact]
        public void ParameterGoesToTheUiAndAnEditedValueComesBack()
        {
            var permission = new DefaultUserPermission();
            // The test expects Damping to come back editable (ReadOnly false) under the
            // Maintenance level given here.
            permission.SetUpUserPermission(new UserInfo(UserInfo.UserLevel.Maintenance));
            var mapper = new UiMapper(permission, new ResourceProvider(), CultureInfo.InvariantCulture);
            var model = new TestModel();
            model.EnableRules(EnableRulesFlags.AutoAction);
            // The mapper reads and writes this working copy, not the model. The test expects
            // Damping's starting value of 0.5 s to show through it.
            IWorkingCopy copy = model.CreateWorkingCopy(ValueSource.UserInterface);

            var info = new ParameterUiInfo();
            mapper.GetControlData(copy.ParameterAccess, "Damping", info);
            // After the round trip, the value is still carried as serialized data in
            // SerializedValue and has to be deserialized as a float.
            info = RoundTrip(info);
            Assert.Equal(0.5f, info.SerializedValue.Deserialize<float>());
            Assert.Equal("s", info.Unit);
            Assert.True(info.Valid == true && info.ReadOnly == false && info.Modified == false);

            var edited = new ParameterUiInfo();
            edited.SerializedValue.Serialize(2.5f);
            // The edited value is serialized as a float and round-tripped before the mapper sees
            // it. The mapper has to turn it back into the parameter's float Value, which the next
            // line reads as 2.5.
            mapper.ApplyParameterUiValue(copy.ParameterAccess, "Damping", RoundTrip(edited));
            Assert.Equal(2.5f, copy.ParameterAccess.GetParameter("Damping").GetProperty<float>(PropertyIds.Value));

            var invalid = new ParameterUiInfo();
            invalid.SerializedValue.Serialize(-1f);
            // -1 is expected to break Damping's rules. The apply does not throw; the failure shows
            // only in the state read back afterwards.
            mapper.ApplyParameterUiValue(copy.ParameterAccess, "Damping", RoundTrip(invalid));
            var back = new ParameterUiInfo();
            mapper.GetControlData(copy.ParameterAccess, "Damping", back);
            Assert.False(back.Valid);
            Assert.False(string.IsNullOrEmpty(back.ValidationError));
            // The mapper is expected to copy the validation error text into StateMessage as well.
            Assert.Equal(back.ValidationError, back.StateMessage);
        }
    }
}
