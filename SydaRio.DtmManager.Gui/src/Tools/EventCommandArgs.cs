/*
 * Carries the bound parameter, the routed event's arguments and the event itself to the executed
 * command; the constructor sets them once.
 */
using System.Windows;

namespace SydaRio.DtmManager.Gui.Tools
{
  public class EventCommandArgs
  {
    public EventCommandArgs(object commandParameter, RoutedEventArgs eventArgs, RoutedEvent routedEvent)
    {
      Event = routedEvent;
      EventArgs = eventArgs;
      CommandParameter = commandParameter;
    }

    public object CommandParameter { get; private set; }
    public RoutedEventArgs EventArgs { get; private set; }
    public RoutedEvent Event { get; private set; }
  }
}
