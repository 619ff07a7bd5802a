using System;
using System.Collections.Generic;
using SydaRio.DtmManager.Parameter.Types;

namespace SydaRio.DtmManager.Parameter.Rules
{
    /// <summary>
    /// Where a written value comes from; rules receive it with every write.
    /// </summary>
    public enum ValueSource
    {
        Unspecified,
        UserInterface,
        PhysicalDevice,
        DefaultValue,
        DeviceDataInterface,
        InstanceDataInterface
    }

    /// <summary>
    /// Argument of ParameterModelCore.EnableRules: exactly one of Enable and Disable, optionally
    /// ForceRun to run the rules over the whole model first. SuspendReplyAccess is passed on with
    /// the flags and changes nothing in the rules.
    /// </summary>
    [Flags]
    public enum EnableRulesFlags
    {
        Enable = 0x01,
        Disable = 0x02,
        ForceRun = 0x04,
        SuspendReplyAccess = 0x08,
        AutoAction = Enable,
        SuspendAutoAction = Disable
    }

    /// <summary>
    /// Carries a change of a source parameter to a target parameter; the target may be written
    /// only at the target property (all of it when that id is 0).
    /// </summary>
    public delegate void ReferenceAction(PropertyChangedInfo changedInfo, IEnumerable<IParameter> sourceParameters,
        IParameter targetParameter, ushort targetPropertyId, object actionState);

    /// <summary>
    /// Checks a target parameter after a source changed; it may write only the target's validity
    /// results.
    /// </summary>
    public delegate void PostValidateAction(PropertyChangedInfo changedInfo, IEnumerable<IParameter> sourceParameters,
        IParameter targetParameter, object actionState);

    /// <summary>
    /// Replaces the value read from a parameter property; returns the value the reader gets.
    /// </summary>
    public delegate object FilterAction(IParameter parameter, ushort propertyId, object value, object state);
}
