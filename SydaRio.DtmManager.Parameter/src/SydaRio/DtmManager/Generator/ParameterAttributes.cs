using System;

namespace SydaRio.DtmManager.Generator
{
    /// <summary>
    /// Gives an interface property of a parameter type its property id; the parameter template
    /// creates one property per attributed interface property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public sealed class PropertyIdAttribute : Attribute
    {
        public PropertyIdAttribute(ushort id)
        {
            Id = id;
        }

        public ushort Id { get; private set; }
    }

    /// <summary>
    /// Names the parameter type that implements the attributed interface.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
    public sealed class ParameterTypeAttribute : Attribute
    {
        public ParameterTypeAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
