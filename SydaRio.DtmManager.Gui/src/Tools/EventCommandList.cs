using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;

namespace SydaRio.DtmManager.Gui.Tools
{
  /// <summary>
  /// The commands of one element (see EventCommands). A FreezableCollection, so the commands take
  /// the element's DataContext for their bindings. Commands added or removed while the list is
  /// attached are attached to or detached from the element at once.
  /// </summary>
  public class EventCommandList : FreezableCollection<EventCommand>
  {
    private DependencyObject _attachedObject;
    private readonly List<EventCommand> _attachedCommands = new List<EventCommand>();

    public EventCommandList()
    {
      ((INotifyCollectionChanged)this).CollectionChanged += HandleCollectionChanged;
    }

    public void AttachTo(DependencyObject attachedObject)
    {
      _attachedObject = attachedObject;
      foreach (var command in _attachedCommands)
      {
        if (!Contains(command)) { command.Detach(); }
      }
      _attachedCommands.Clear();
      foreach (var command in this)
      {
        command.Attach(attachedObject);
        _attachedCommands.Add(command);
      }
    }

    public void Detach()
    {
      foreach (var command in _attachedCommands)
      {
        command.Detach();
      }
      _attachedCommands.Clear();
      _attachedObject = null;
    }

    private void HandleCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
    {
      if (_attachedObject != null) { AttachTo(_attachedObject); }
    }

    protected override Freezable CreateInstanceCore()
    {
      return new EventCommandList();
    }
  }
}
