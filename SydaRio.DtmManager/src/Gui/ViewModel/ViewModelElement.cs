/*
 * Base for view-model objects that announce property changes and keep a parent link to child view
 * models. Derived setters call SetProperty, which ignores values equal under AreEqual and raises
 * PropertyChanging with arguments that can refuse the change. If the change goes ahead, it
 * detaches the old value's view-model children, stores the new value, sets the new children's
 * Parent to this element, and then raises PropertyChanged. Subclasses observe changes through the
 * virtual OnPropertyChanging and OnPropertyChanged hooks.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SydaRio.DtmManager.Gui.ViewModel
{
    public abstract class ViewModelElement
        : INotifyPropertyChanged,
          INotifyPropertyChanging
    {
        #region Fields 
        private ViewModelElement _parent;
        #endregion

        #region Properties

        public ViewModelElement Parent
        {
            get { return _parent; }
            // Driven by SetParent when an owning property changes. Unlike SetPropertyInternal, it
            // raises each event before its hook and has no veto step.
            internal set
            {
                if ( AreEqual( _parent, value) )
                {
                    return;
                }
                InvokePropertyChanging(PropertyNames.Parent);
                OnPropertyChanging(PropertyNames.Parent);
                _parent = value;
                InvokePropertyChanged(PropertyNames.Parent);
                OnPropertyChanged(PropertyNames.Parent);
            }
        }
        #endregion


        #region Methods 
        public static class PropertyNames
        {
            public const string Parent = "Parent";
        }

        /// <summary>
        /// Compares item by item with Object.Equals, in order: [1,2] and [1,2] in separate lists
        /// are equal, [1,2] and [2,1] are not, and a null list equals only another null.
        /// </summary>
        public static bool CompareLists(IList left, IList right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            if ((left == null) || (right == null))
            {
                return false;
            }
            if (left.Count != right.Count)
            {
                return false;
            }
            for (int i = 0; i < left.Count; i++)
            {
                Object leftItem = left[i];
                Object rightItem = right[i];
                if (!Object.Equals(leftItem, rightItem))
                {
                    return false;
                }
            }
            return true;
        }

        protected void InvokePropertyChanged(string propertyName)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // subscriber list if another thread unsubscribes in between.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void InvokePropertyChanging(string propertyName)
        {
            var handler = PropertyChanging;
            if (handler != null)
            {
                handler(
                    this,
                    new ViewModelElementChangingEventArgs(propertyName));
            }
        }


        protected void InvokePropertyChanging(PropertyChangingEventArgs eventArgs)
        {
            var handler = PropertyChanging;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
        }

        protected virtual void OnPropertyChanging(string propertyName)
        {
        }



        /// <summary>
        /// The default implementation accepts every change.
        /// </summary>
        protected virtual void OnPropertyChanging(
            string propertyName, out bool acceptChanging)
        {
            acceptChanging = true;
        }

        /// <summary>
        /// propertyName defaults to the calling member's name through CallerMemberName.
        /// </summary>
        protected void SetProperty<TPropertyType>(ref TPropertyType backingField,
                                                         TPropertyType newValue,
                                                         [CallerMemberName] string propertyName = null)
        {
            if (AreEqual(backingField, newValue))
            {
                return;
            }
            SetPropertyInternal(ref backingField, newValue, propertyName);
        }

        protected static bool AreEqual<T>(T value1, T value2)
        {
            // For reference types, two nulls are equal, and when T itself is an IList type, lists
            // with equal items count as equal even as different instances. The check uses the
            // declared T, so a list held in an object-typed property falls through to
            // Object.Equals.
            if (!typeof(T).IsValueType)
            {
                if ((value1 == null) && (value2 == null))
                {
                    return true;
                }
                if (typeof(IList).IsAssignableFrom(typeof(T)))
                {
                    if (CompareLists(value1 as IList, value2 as IList))
                    {
                        return true;
                    }
                }
            }
            if (Object.Equals(value1, value2))
            {
                return true;
            }
            return false;
        }

        private static void SetParent<TPropertyType>(
            TPropertyType backingField,
            ViewModelElement parent)
        {
            // The branch is chosen from the declared property type. A single view model gets the
            // parent directly, while a list property reparents each non-null entry that is a
            // ViewModelElement and skips other entries.
            if (typeof(ViewModelElement).IsAssignableFrom(
                typeof(TPropertyType)))
            {
                ViewModelElement toBeRemovedOrAdded
                    = backingField as ViewModelElement;
                if (toBeRemovedOrAdded != null)
                {
                    toBeRemovedOrAdded.Parent = parent;
                }
            }
            else if (typeof(IList).IsAssignableFrom(typeof(TPropertyType)))
            {
                IList typedCollection
                    = backingField as IList;
                if (typedCollection != null)
                {
                    foreach (var entry in typedCollection)
                    {
                        if (entry == null)
                        {
                            continue;
                        }
                        if (!typeof(ViewModelElement).IsAssignableFrom(
                                entry.GetType()))
                        {
                            continue;
                        }
                        ViewModelElement toBeRemovedOrAdded =
                            entry as ViewModelElement;
                        if (toBeRemovedOrAdded != null)
                        {
                            toBeRemovedOrAdded.Parent = parent;
                        }
                    }
                }
            }
        }


        private void SetPropertyInternal<TPropertyType>(
            ref TPropertyType backingField,
            TPropertyType newValue,
            string propertyName)
        {
            ViewModelElementChangingEventArgs eventArgs =
               new ViewModelElementChangingEventArgs(propertyName);
            InvokePropertyChanging(eventArgs);
            OnPropertyChanging(propertyName);
            // A PropertyChanging handler can reject the change through the shared arguments; the
            // field, the parents and PropertyChanged then stay untouched.
            if (!eventArgs.ChangingAccepted)
            {
                return;
            }
            // Old children are detached before the assignment and new ones attached after it, so
            // an element present in both values ends with this element as parent. Items added to
            // an existing list in place never pass through here and are not reparented.
            SetParent(backingField, null);
            backingField = newValue;
            SetParent(backingField, this);
            // On the changed side, the hook runs before the public event, the reverse of the
            // changing side.
            OnPropertyChanged(propertyName);
            InvokePropertyChanged(propertyName);
        }
        #endregion

        #region Events 

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;

        #endregion
    }
}
