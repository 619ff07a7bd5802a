/*
 * Gives a parameter control's child parts automation IDs derived from the control's own
 * AutomationProperties.AutomationId, and lets callers watch that ID for changes. Reading, writing
 * and watching all go through a DependencyPropertyDescriptor built for the generic argument's
 * static type.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace SydaRio.DtmManager.Gui.Tools
{
	internal class AutomationIdHelper
  {
		/// <summary>
		/// If the control has no ID, this does nothing and the parts keep their IDs. Otherwise each
		/// part gets the control ID plus a fixed suffix: an ID of "Flow" yields "FlowLabel",
		/// "FlowStatus", "FlowValue" and "FlowUnit".
		/// </summary>
		internal static void  SynchronizeAutomationIds<TParameterControl, TLabel, TStatus, TValue, TUnit>(TParameterControl parameterControl, TLabel label, TStatus status, TValue value, TUnit unit) where TParameterControl: Control where TLabel: DependencyObject where TStatus: DependencyObject where TValue: DependencyObject where TUnit: DependencyObject
  {
    string myId = GetAutomationId(parameterControl);
    if (string.IsNullOrEmpty(myId)) { return; }

    SetAutomationId(label, myId + "Label");
    SetAutomationId(status, myId + "Status");
    SetAutomationId(value, myId + "Value");
    SetAutomationId(unit, myId + "Unit");
  }

		private static string GetAutomationId<T>(T dependencyObject) where T : DependencyObject
  {
    // A null object and a descriptor that cannot be built both give null, which the caller treats
    // as no ID.
    if (dependencyObject == null) { return null; }

    DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(AutomationProperties.AutomationIdProperty, typeof(T));
    if (descriptor == null) { return null; }

    return descriptor.GetValue(dependencyObject) as string;
  }

		private static void SetAutomationId<T>(T dependencyObject, string id) where T : DependencyObject
  {
    if (dependencyObject == null) { return; }

    DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(AutomationProperties.AutomationIdProperty, typeof(T));
    if (descriptor == null) { return; }

    descriptor.SetValue(dependencyObject, id);
  }

		/// <summary>
		/// The handler fires whenever the control's automation ID changes. To undo the
		/// subscription, RemoveEventHandler must be given the same delegate and the same type
		/// argument.
		/// </summary>
		internal static void  AddEventHandler<T>(T parameterControl, EventHandler eventHandler) where T: Control
  {
    DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(AutomationProperties.AutomationIdProperty, typeof(T));
    descriptor.AddValueChanged(parameterControl, eventHandler);
  }

		internal static void  RemoveEventHandler<T>(T parameterControl, EventHandler eventHandler) where T: Control
  {
    DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(AutomationProperties.AutomationIdProperty, typeof(T));
    descriptor.RemoveValueChanged(parameterControl, eventHandler);
  }
	}
}
