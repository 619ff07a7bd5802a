/*
 * Binds a routed event on an element to an ICommand. Once Attach has been called with a UIElement
 * and Event is set, each raising of that event runs Command if its CanExecute accepts
 * CommandParameter. Changing Event while attached moves the handler to the new event, and Detach
 * removes it. Deriving from Animatable makes it a Freezable, so it can be declared in XAML and
 * cloned.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace SydaRio.DtmManager.Gui.Tools
{
  public class EventCommand : Animatable
	{
    public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(EventCommand), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(HandleCommandPropertyChanged)));
    public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(EventCommand), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(HandleCommandParameterChanged)));
    public static readonly DependencyProperty EventProperty = DependencyProperty.Register("Event", typeof(RoutedEvent), typeof(EventCommand), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(HandleEventChanged)));

    public ICommand Command
    {
      get { return (ICommand)GetValue(CommandProperty); }
      set { SetValue(CommandProperty, value); }
    }

    public object CommandParameter
    {
      get { return GetValue(CommandParameterProperty); }
      set { SetValue(CommandParameterProperty, value); }
    }

    public RoutedEvent Event
    {
      get { return (RoutedEvent)GetValue(EventProperty); }
      set { SetValue(EventProperty, value); }
    }

    private DependencyObject _attachedObject;
    /// <summary>
    /// Records the event the handler was actually added for, so removal targets it even after the
    /// Event property has changed.
    /// </summary>
    private RoutedEvent _registeredEvent;

    private static void HandleEventChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
      var command = sender as EventCommand;
      if (command != null) { command.OnEventNameChanged(); }
    }

    private static void HandleCommandParameterChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
      var command = sender as EventCommand;
      if (command != null) { command.OnCommandParameterChanged(); }
    }

    private static void HandleCommandPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
      var command = sender as EventCommand;
      if (command != null) { command.OnCommandPropertyChanged(); }
    }

    public void Attach(DependencyObject attachedObject)
    {
      // Attaching to the same object again is a no-op. A different object first takes the handler
      // off the previous one.
      if (attachedObject.Equals(_attachedObject))
      {
        return;
      }

      Detach();
      _attachedObject = attachedObject;
      RegisterEventHandler();
    }

    public void Detach()
    {
      UnregisterEventHandler();
      _attachedObject = null;
    }

    private void RegisterEventHandler()
    {
      var element = _attachedObject as UIElement;
      if (element == null)
      {
        return;
      }

      // Removing the earlier subscription first keeps at most one handler on the element.
      UnregisterEventHandler();
      if (Event != null)
      {
        element.AddHandler(Event, new RoutedEventHandler(OnEvent));
        _registeredEvent = Event;
      }
    }

    private void UnregisterEventHandler()
    {
      var element = _attachedObject as UIElement;
      if (element == null)
      {
        return;
      }

      if (_registeredEvent == null)
      {
        return;
      }

      // A new delegate still removes the earlier one, because delegate equality compares target
      // and method.
      element.RemoveHandler(_registeredEvent, new RoutedEventHandler(OnEvent));
      _registeredEvent = null;
    }

    private void OnEventNameChanged()
    {
      // Runs on every change of Event. Until Attach receives a UIElement it does nothing, and
      // Attach adds the handler later.
      RegisterEventHandler();
    }

    private void OnCommandPropertyChanged()
    {
    }

    private void OnCommandParameterChanged()
    {
    }

    private void OnEvent(object sender, RoutedEventArgs args)
    {
      // CanExecute is asked with the raw CommandParameter. Execute, however, receives an
      // EventCommandArgs that wraps that parameter together with the routed event args and the
      // event.
      if (Command != null && Command.CanExecute(CommandParameter))
      {
        Command.Execute(new EventCommandArgs(CommandParameter, args, Event));
      }
    }

    /// <summary>
    /// Freezable calls this factory when it clones an instance.
    /// </summary>
    protected override Freezable CreateInstanceCore()
    {
      return new EventCommand();
    }
  }
}
