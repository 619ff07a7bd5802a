/*
 * Keeps one EventCommandList per object in a private attached property, attaching and detaching
 * lists as that property changes.
 */
using System.Windows;

namespace SydaRio.DtmManager.Gui.Tools
{
  public static class EventCommands
	{
    private static readonly DependencyProperty EventListProperty = DependencyProperty.RegisterAttached("ShadowEventList", typeof(EventCommandList), typeof(EventCommands), new FrameworkPropertyMetadata(OnEventListChanged));

    /// <summary>
    /// Replacing a list detaches the old one before the new one is attached to the same object.
    /// </summary>
    private static void OnEventListChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
      var newList = args.NewValue as EventCommandList;
      var oldList = args.OldValue as EventCommandList;
      if (oldList != null)
      {
        oldList.Detach();
      }
      if (newList != null)
      {
        newList.AttachTo(obj);
      }
    }

    public static EventCommandList GetEventList(DependencyObject dependencyObject)
    {
      // The first access creates and stores an empty list. Storing it fires OnEventListChanged,
      // which attaches the list to the object.
      var eventList = dependencyObject.GetValue(EventListProperty) as EventCommandList;
      if (eventList == null)
      {
        eventList = new EventCommandList();
        dependencyObject.SetValue(EventListProperty, eventList);
      }
      return eventList;
    }
	}
}
