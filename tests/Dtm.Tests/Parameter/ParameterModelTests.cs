/*
 * Tests an offline parameter model and its data model: working copies that hold changes until
 * commit or undo, write guards, validation limits, defaults and save/load through a stream, group
 * access filters, mapping properties to display text, a custom parameter type, and metadata in a
 * working copy. Each test builds its own fresh model, so no state passes from one test to another.
 * Every save goes to a MemoryStream that must be rewound before the load reads it.
 */
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using Dtm.Tests.Globalization;
using SydaRio.DtmManager;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter;
using SydaRio.DtmManager.Parameter.DataModel.Common;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.Events.Exceptions;
using SydaRio.DtmManager.Parameter.DataModel.Extensions.WorkingCopy;
using SydaRio.DtmManager.Parameter.Groups;
using SydaRio.DtmManager.Parameter.Rules;
using SydaRio.DtmManager.Parameter.SEFXMParameters;
using SydaRio.DtmManager.Parameter.Types;
using SydaRio.DtmManager.Utilities;
using Xunit;

namespace Dtm.Tests.Parameter
{
    public class ParameterModelTests
    {
        [Fact]
        public void WorkingCopyCommitsOrDiscardsItsChanges()
        {
            var model = new TestModel();

            // Changes made through a working copy stay in the copy: the model still reads "TAG"
            // until CommitChanges writes "PT-1" through and clears IsDirty.
            IWorkingCopy committed = model.CreateWorkingCopy(ValueSource.UserInterface);
            committed.ParameterAccess.GetParameter("Tag").SetProperty(PropertyIds.Value, "PT-1");
            Assert.True(committed.IsDirty);
            Assert.Equal("TAG", model.Get<string>("Tag"));
            committed.CommitChanges();
            Assert.False(committed.IsDirty);
            Assert.Equal("PT-1", model.Get<string>("Tag"));

            IWorkingCopy discarded = model.CreateWorkingCopy(ValueSource.UserInterface);
            discarded.ParameterAccess.GetParameter("Tag").SetProperty(PropertyIds.Value, "XX");
            Assert.True(discarded.IsDirty);
            // After UndoChanges the copy reads the model's committed "PT-1" again rather than the
            // discarded "XX", and the model is untouched.
            discarded.UndoChanges();
            Assert.False(discarded.IsDirty);
            Assert.Equal("PT-1", discarded.ParameterAccess.GetParameter("Tag").GetProperty<string>(PropertyIds.Value));
            Assert.Equal("PT-1", model.Get<string>("Tag"));
        }

        [Fact]
        public void WritesAreRefusedWhereTheRulesForbidThem()
        {
            var model = new TestModel();
            // With PreventChangeIfDirty, the dirty guard copy makes the direct model write below
            // throw ValueChangeDeniedException.
            IWorkingCopy guard = model.CreateWorkingCopy(WorkingCopyPolicy.PreventChangeIfDirty, ValueSource.UserInterface);
            guard.ParameterAccess.GetParameter("Tag").SetProperty(PropertyIds.Value, "GUARD");

            Assert.Throws<ValueChangeDeniedException>(() => model.ParameterAccess.GetParameter("Tag").SetProperty(PropertyIds.Value, "OTHER"));

            // A snapshot is read-only, so any write to it throws InvalidWriteOperationException.
            IParameter snapshot = model.ParameterAccess.GetParameter("Damping").CreateSnapshot();
            Assert.Throws<InvalidWriteOperationException>(() => snapshot.SetProperty(PropertyIds.Value, 1f));
        }

        [Fact]
        public void ValidationRejectsValuesOutsideTheParameterLimits()
        {
            var model = new TestModel();
            // Rules are enabled before any copy is created, so that each SetProperty below updates
            // the parameter's IsValid.
            model.EnableRules(EnableRulesFlags.AutoAction);

            // Each value goes into its own fresh working copy, so one rejected value cannot affect
            // the next check. The id is the assertion message, which names the parameter that
            // failed.
            void AssertRejected(string id, object value)
            {
                IWorkingCopy copy = model.CreateWorkingCopy(ValueSource.UserInterface);
                IParameter parameter = copy.ParameterAccess.GetParameter(id);
                parameter.SetProperty(PropertyIds.Value, value);
                Assert.False(parameter.GetProperty<bool>(PropertyIds.IsValid), id);
                Assert.False(copy.AllParametersValid());
            }

            AssertRejected("Tag", "TOO-LONG-TAG");
            AssertRejected("Damping", -1f);
            // Each of these values lies outside the limits the test model sets for its parameter.
            // For Unit, 7 is rejected while TestModel.Celsius.Value is accepted below.
            AssertRejected("AssemblyNumber", 16777216u);
            AssertRejected("Unit", 7);

            // This is the positive case: a fresh copy holding a valid unit reports all of its
            // parameters valid.
            IWorkingCopy valid = model.CreateWorkingCopy(ValueSource.UserInterface);
            valid.ParameterAccess.GetParameter("Unit").SetProperty(PropertyIds.Value, TestModel.Celsius.Value);
            Assert.True(valid.AllParametersValid());
        }

        [Fact]
        public void DefaultsApplyAndSurviveASaveLoadRoundTrip()
        {
            var model = new TestModel();
            // These values are the defaults the model holds straight after construction.
            Assert.Equal("TAG", model.Get<string>("Tag"));
            Assert.Equal(0.5f, model.Get<float>("Damping"));
            Assert.Equal(35, model.Get<int>("Unit"));

            model.ParameterAccess.GetParameter("AssemblyNumber").SetProperty(PropertyIds.Value, 4711u);
            var stream = new MemoryStream();
            ((IParameterGroupPersistent)model.DefaultParameterGroup).Save(stream);

            var loaded = new TestModel();
            // Save leaves the stream positioned at its end, so it must be rewound or Load would
            // read nothing.
            stream.Position = 0;
            ((IParameterGroupPersistent)loaded.DefaultParameterGroup).Load(stream);
            Assert.Equal(4711u, loaded.Get<uint>("AssemblyNumber"));
            // Tag was saved at its default, so after the load it still reads "TAG" while
            // AssemblyNumber takes the saved 4711.
            Assert.Equal("TAG", loaded.Get<string>("Tag"));
        }

        [Fact]
        public void GroupAccessFiltersChangeWhatTheGroupReads()
        {
            var model = new TestModel();
            IParameterGroup group = model.GroupAccess.CreateGroup("Range");
            group.AddParameter("AssemblyNumber", true);
            // The filter multiplies the stored value by its state, 2u. The model's AssemblyNumber
            // is 7, so a read through the group gives 7 * 2 = 14.
            group.AddPropertyAccessFilter("AssemblyNumber", PropertyIds.Value, (parameter, id, value, state) => (uint)value * (uint)state, 2u);

            IParameterGroup read = model.GroupAccess.GetGroup("Range");
            Assert.Equal(14u, read.ParameterAccess.GetParameter("AssemblyNumber").GetProperty<uint>(PropertyIds.Value));
            // The filter acts only on reads through the group: the model itself still reads 7.
            Assert.Equal(7u, model.Get<uint>("AssemblyNumber"));
        }
    
        [Fact]
        public void PropertyMapperGivesLabelValueAndUnit()
        {
            var provider = new ResourceProvider();
            // The label token set below resolves through this translator to "Hello".
            provider.RegisterTranslator(new ResXResourceTranslator(ResourceToken.DefaultModule, typeof(Texts), CultureInfo.InvariantCulture));
            var model = new TestModel();
            IParameter damping = model.ParameterAccess.GetParameter("Damping");
            damping.SetProperty(PropertyIds.Label, new ResourceToken("", "Hello"));
            IParameterPropertyMapper mapper = new DefaultParameterPropertyMapper(provider, CultureInfo.InvariantCulture);

            Assert.Equal("Hello", mapper.GetPropertyValue(damping, PropertyIds.Label));
            // The invariant culture formats 0.5 with a dot.
            Assert.Equal("0.5", mapper.GetPropertyValue(damping, PropertyIds.Value));
            Assert.Equal("s", mapper.GetPropertyValue(damping, PropertyIds.Unit));

            BoolOfflineParameter flag = model.AddBoolParameter("Flag", new ResourceToken("", "flag"), true, new ResourceToken(string.Empty), true);
            flag.LabelForTrue = new ResourceToken("", "Hello");
            flag.LabelForFalse = new ResourceToken("", "Missing");
            flag.Value = true;
            Assert.Equal("Hello", mapper.GetPropertyValue(flag, PropertyIds.Value));
            flag.Value = false;
            // A token that the translator cannot resolve maps to its key in parentheses.
            Assert.Equal("(Missing)", mapper.GetPropertyValue(flag, PropertyIds.Value));

            var bits = new BitArray(40);
            bits[0] = bits[1] = bits[3] = bits[5] = bits[7] = bits[32] = true;
            BinaryBitArrayOfflineParameter bitArray = model.AddBinaryBitArrayParameter("Bits", new ResourceToken("", "bits"), bits, new ResourceToken(string.Empty), true);
            bitArray.Value = bits;
            // The bits read as an unsigned number with bit 0 least significant. Bits 0, 1, 3, 5
            // and 7 give 1 + 2 + 8 + 32 + 128 = 0xAB, and bit 32 adds 0x100000000. The result,
            // 0x1000000AB, is shown in hex without leading zeros.
            Assert.Equal("1000000AB", mapper.GetPropertyValue(bitArray, PropertyIds.Value));
        }

        private class CetTypeContext : OfflineTypeContext
        {
            protected override void RegisterParameterTypes()
            {
                // The base registrations run first, so the standard parameter types remain
                // available beside the added one.
                base.RegisterParameterTypes();
                RegisterParameterType(typeof(CetControlOfflineParameter));
            }
        }

        private class CetModel : OfflineParameterModel
        {
            public CetModel() : base(new CetTypeContext()) { }

            /// <summary>
            /// AddCet registers the parameter under the id "Cet". Because of this, the loaded model
            /// must call it before Load so the saved values have a parameter to land in.
            /// </summary>
            public CetControlOfflineParameter AddCet() => AddParameter<CetControlOfflineParameter>("Cet");
        }

        [Fact]
        public void ControlParameterKeepsItsRuleAndIdApartThroughSaveAndLoad()
        {
            var model = new CetModel();
            CetControlOfflineParameter cet = model.AddCet();
            cet.DefaultValue = cet.Value = "value";
            cet.ValidationRule = "rule";
            cet.CetId = "id";
            // ValidationRule is read back after CetId is set, which shows that the two are stored
            // apart and setting the id does not overwrite the rule.
            Assert.Equal("rule", cet.ValidationRule);

            var stream = new MemoryStream();
            ((IParameterGroupPersistent)model.DefaultParameterGroup).Save(stream);
            var loaded = new CetModel();
            CetControlOfflineParameter back = loaded.AddCet();
            stream.Position = 0;
            ((IParameterGroupPersistent)loaded.DefaultParameterGroup).Load(stream);
            Assert.Equal("rule", back.ValidationRule);
            // Both values survive the round trip, each in its own property.
            Assert.Equal("id", back.CetId);
        }

        [Fact]
        public void MetadataChangesStayInTheWorkingCopyUntilCommit()
        {
            var model = new BaseDataModel();
            // The path points at value "V" under node "N", with int metadata under keys 1 and 2.
            ElementPath path = PathFactory.Create(model.WriteAccess.CreateNode(PathFactory.CreatePartial("N"), null, StorageClass.Dynamic), "V");
            model.WriteAccess.CreateValue(path, null, StorageClass.Dynamic, typeof(int));
            model.WriteAccess.CreateMetadata(path, 1, null, StorageClass.Dynamic, typeof(int));
            model.WriteAccess.CreateMetadata(path, 2, null, StorageClass.Dynamic, typeof(int));
            var copy = new DataModelWorkingCopy(model);

            copy.WriteAccess.SetMetadataValue(path, 1, 5);
            // The range is read between the two writes. The next assertion shows the second write
            // still stays in the copy and the model keeps 0 for key 2.
            copy.ReadAccess.GetMetadataRange(path).ToList();
            copy.WriteAccess.SetMetadataValue(path, 2, 9);
            Assert.Equal(0, model.ReadAccess.GetMetadataValue(path, 2));

            copy.WriteAccess.RemoveMetadata(path, 1);
            // The removal is visible in the copy: only key 2 is left in its range.
            Assert.Equal(new ushort[] { 2 }, copy.ReadAccess.GetMetadataRange(path).Select(m => m.Key));

            // UndoChanges drops the pending writes to keys 1 and 2 and the removal. Setting key 3,
            // which was never created, then makes the copy dirty again.
            copy.UndoChanges();
            copy.WriteAccess.SetMetadataValue(path, 3, "new");
            Assert.True(copy.IsDirty);
            copy.CommitChanges();
            Assert.Equal("new", model.ReadAccess.GetMetadataValue(path, 3));
            // After the commit, key 3 holds "new" in the model, while key 2 keeps 0 because its
            // earlier change was undone.
            Assert.Equal(0, model.ReadAccess.GetMetadataValue(path, 2));
        }
    }
}
