using System;
using System.Collections.Generic;

namespace SydaRio.DtmManager.Communication.Hart
{
    /// <summary>
    /// Represents a Hart CommandList.
    /// </summary>
    /// <typeparam name="T">specify type of Hart Command.</typeparam>
    public class HartCommandList<T> : List<T> where T : HartCommand
    {
        /// <summary>
        /// Initializes a new instance of the HartCommandList class.
        /// </summary>
        public HartCommandList()
        {
        }

        /// <summary>
        /// Overriding Add to restrict duplicate commands to be added in Command List
        /// </summary>
        public new void Add(T item)
        {
            // "new" hides List<T>.Add, so the duplicate check runs only when the list is used
            // through its HartCommandList type; calls through List<T>, AddRange or Insert skip it.
            if (IsExists(item))
            {
                var exceptionMessage = string.Format("Failed to add HART Command '{0}' with Transaction Id '{1}' to Bus Mapping Model. Same command with same Transaction Id already exists.", item.CommandNumber, item.TransactionId);
                throw new ArgumentException(exceptionMessage);
            }

            base.Add(item);
        }

        private bool IsExists(T item)
        {
            return IsSameCommandExists(item);
        }

        private bool IsSameCommandExists(T item)
        {
            // Linear scan per Add, so adding n commands costs O(n²) comparisons.
            foreach (T t in this)
            {
                bool isSameCommand = HartCommandComparer.IsSameCommand(t, item);
                if (isSameCommand)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
