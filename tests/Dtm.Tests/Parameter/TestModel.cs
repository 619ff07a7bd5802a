/*
 * Builds a small offline parameter model with a string, a float, an unsigned integer and an
 * enumeration parameter, each with a limit or a set of choices. The constructor applies the
 * default values once all four are added. Get reads a parameter's Value property by id for use in
 * assertions.
 */
using System.Collections.Generic;
using SydaRio.DtmManager.Globalization;
using SydaRio.DtmManager.Parameter;
using SydaRio.DtmManager.Parameter.Types;

namespace Dtm.Tests.Parameter
{
    /// <summary>An offline model built the way the MST885i DTM's OfflineDataset builds its own.</summary>
    public class TestModel : OfflineParameterModel
    {
        /// <summary>
        /// Static entries, so tests can compare against the same objects the Unit parameter uses.
        /// </summary>
        public static readonly EnumerationEntry Celsius = new EnumerationEntry(32, new ResourceToken("degC"));
        public static readonly EnumerationEntry Kelvin = new EnumerationEntry(35, new ResourceToken("K"));

        public TestModel()
        {
            AddStringParameter("Tag", new ResourceToken("", "short_tag"), "TAG", new ResourceToken(string.Empty), true).MaximumLength = 8;
            AddFloatParameter("Damping", new ResourceToken("", "damping"), 0.5f, new ResourceToken("s"), true).MinimumValue = 0;
            // The maximum, 16777215, equals 2^24 − 1.
            AddUIntParameter("AssemblyNumber", new ResourceToken("", "assembly_number"), 7, new ResourceToken(string.Empty), true).MaximumValue = 16777215;
            AddEnumParameter("Unit", new ResourceToken("", "unit"), new List<EnumerationEntry> { Celsius, Kelvin }, Kelvin, new ResourceToken(string.Empty), true);
            // Runs last, once all four parameters exist.
            ApplyDefaultValues();
        }

        /// <summary>
        /// For example, Get&lt;float&gt;("Damping") reads the Damping value, which starts at 0.5.
        /// </summary>
        public T Get<T>(string id) => ParameterAccess.GetParameter(id).GetProperty<T>(PropertyIds.Value);
    }
}
