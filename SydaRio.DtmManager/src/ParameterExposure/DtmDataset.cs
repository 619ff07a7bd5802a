using System;

using Fdt.Dtm.CommonComponent.Contract;
using Fdt.Frame.Storage;
using Fdt.Dtm;
using Fdt;

using SydaRio.DtmManager.Globalization;

namespace SydaRio.DtmManager.ParameterExposure
{
	/// <summary>
	/// Implementation of the IDataset interface for a forwarding object of the IDataset interface.
	/// </summary>
	internal class DtmDataset : IDataset, IDisposable
	{
		bool _disposed;
		readonly object _syncRoot = new object();

		IDataset _originalDataset;
		readonly IDtmComponent _dtmComponent;
		readonly IResourceProvider _resourceProvider;

		int _datasetLockCounter;
		LockResult _lastLockResult;

		/// <summary>
		/// Creates a new instance of the object.
		/// </summary>
		/// <param name="dataset">Reference to the dataset that to be forwarded.</param>
		/// <param name="dtmComponent">Component, for logging internal errors.</param>
		public DtmDataset(IDataset dataset, IDtmComponent dtmComponent, IResourceProvider resourceProvider)
		{
			if(dataset == null)
			{
				throw new ArgumentNullException("dataset");
			}
			if(dtmComponent == null)
			{
				throw new ArgumentNullException("dtmComponent");
			}
			if (dtmComponent == null)
				throw new ArgumentNullException("dtmComponent");

			_originalDataset = dataset;
			_dtmComponent = dtmComponent;
			_resourceProvider = resourceProvider;

			_lastLockResult = new LockResult(false);

			this.RegisterTransactionEvents();
		}

		#region IDisposable implementation

		public void Dispose()
		{
			Dispose(true);
		}
		protected virtual void Dispose(bool disposing)
		{
			if(_disposed)
			{	return;	}

			if (disposing)
			{
				lock (_syncRoot) 
				{
					if (_datasetLockCounter > 0)
					{
						// Any number of nested locks is reduced to one so that the single
						// CloseTransaction below really releases the underlying dataset, without
						// committing.
						_datasetLockCounter = 1;
						this.CloseTransaction(false);
					}

					// Unsubscribing must happen while _originalDataset is still set, because the
					// event accessors only forward to it when it is not null.
					this.UnRegisterTransactionEvents();
					_datasetLockCounter = 0;
					_lastLockResult = null;
					_originalDataset = null;
				}
			}

			_disposed = true;
		}
		#endregion

		#region ITransactionHandling implementation

		/// <summary>
		/// Registers an event to receive information if an other instance of this dataset has started a 
		/// transaction.
		/// </summary>
		/// <param name="transactionStartedByAnotherInstanceEvent">The event handler which should be called.</param>
		public void RegisterTransactionStartedByAnotherInstanceEvent(TransactionStartedEventHandler transactionStartedByAnotherInstanceEvent)
		{
			if(_disposed)
			{	throw new ObjectDisposedException("The object has been disposed.");	}

			this.TransactionStartedByAnotherInstanceEvent += transactionStartedByAnotherInstanceEvent;
		}
		/// <summary>
		/// Registers an event to receive information if an other instance of this dataset has committed a 
		/// transaction.
		/// </summary>
		/// <param name="transactionCommittedByAnotherInstanceEvent">The event handler which should be called.</param>
		public void RegisterTransactionCommittedByAnotherInstanceEvent(TransactionCommittedEventHandler transactionCommittedByAnotherInstanceEvent)
		{
			if(_disposed)
			{	throw new ObjectDisposedException("The object has been disposed.");	}

			this.TransactionCommittedByAnotherInstanceEvent += transactionCommittedByAnotherInstanceEvent;
		}
		/// <summary>
		/// Registers an event to receive information if an other instance of this dataset has closed a 
		/// transaction.
		/// </summary>
		/// <param name="transactionClosedByAnotherInstanceEvent">The event handler which should be called.</param>
		public void RegisterTransactionClosedByAnotherInstanceEvent(TransactionClosedEventHandler transactionClosedByAnotherInstanceEvent)
		{
			if(_disposed)
			{	throw new ObjectDisposedException("The object has been disposed.");	}

			this.TransactionClosedByAnOtherInstanceEvent += transactionClosedByAnotherInstanceEvent;
		}
		
		/// <summary>
		/// Unregisters an event wich has been registered with RegisterTransactionStartedByAnotherInstanceEvent().
		/// </summary>
		/// <param name="transactionStartedByAnotherInstanceEvent">The event handler which should be called.</param>
		public void UnRegisterTransactionStartedByAnotherInstanceEvent(TransactionStartedEventHandler transactionStartedByAnotherInstanceEvent)
		{
			if(_disposed)
			{	throw new ObjectDisposedException("The object has been disposed.");	}

			this.TransactionStartedByAnotherInstanceEvent -= transactionStartedByAnotherInstanceEvent;
		}
		/// <summary>
		/// Unregisters an event wich has been registered with RegisterTransactionCommittedByAnotherInstanceEvent().
		/// </summary>
		/// <param name="transactionCommittedByAnotherInstanceEvent">The event handler which should be called.</param>
		public void UnRegisterTransactionCommittedByAnotherInstanceEvent(TransactionCommittedEventHandler transactionCommittedByAnotherInstanceEvent)
		{
			if(_disposed)
			{	throw new ObjectDisposedException("The object has been disposed.");	}

			this.TransactionCommittedByAnotherInstanceEvent -= transactionCommittedByAnotherInstanceEvent;
		}
		/// <summary>
		/// Unregisters an event wich has been registered with RegisterTransactionClosedByAnotherInstanceEvent().
		/// </summary>
		/// <param name="transactionClosedByAnotherInstanceEvent">The event handler which should be called.</param>
		public void UnRegisterTransactionClosedByAnotherInstanceEvent(TransactionClosedEventHandler transactionClosedByAnotherInstanceEvent)
		{
			if(_disposed)
			{	throw new ObjectDisposedException("The object has been disposed.");	}

			this.TransactionClosedByAnOtherInstanceEvent -= transactionClosedByAnotherInstanceEvent;
		}

		/// <summary>
		/// Checks if the dataset can be locked.
		/// </summary>
		/// <returns>
		/// True, if the dataset can be locked (not locked or locked by the same instance, false otherwise.
		/// </returns>
		public bool CanBeLocked()
		{
			if(_disposed)
			{	throw new ObjectDisposedException("The object has been disposed.");	}

			bool canBeLocked = false;
			LockResult lockResult = null;

			// This lock is on the last lock result, not on _syncRoot, so it does not serialize
			// against StartTransaction or CloseTransaction.
			lock(_lastLockResult)
			{
				try
				{
					// The check takes a real lock and releases it right away without committing.
					// If this instance already holds a lock, the counter goes up by one and back
					// down, and the outer lock stays in place.
					lockResult = this.StartTransaction();
					canBeLocked = lockResult.IsLocked;
				}
				catch(FdtOperationFailedException ex)
				{
					this._dtmComponent.Logger.LogError(this, ex, "Failed to lock dataset.");
				}
				finally
				{
					if(lockResult != null && lockResult.IsLocked)
		            {
		                this.CloseTransaction(false);
		            }
				}
			}
			
			return canBeLocked;
		}

        /// <summary>
        /// Returns the bulk data stored in the dataset.
        /// </summary>
        public IDataSubsetDictionary BulkData 
        { 
            get
			{
				if(_disposed)
				{	throw new ObjectDisposedException("The object has been disposed.");	}

				if (_originalDataset != null)
				{
					return _originalDataset.BulkData;
				}

				return null;
			}
        }
        /// <summary>
        /// Closes the transaction with the dataset.
        /// </summary>
        /// <param name="commitData">If true, changes will be committed.</param>
        /// <exception cref="FdtInvalidDatasetException">Is thrown if the actual data set is invalid. A repeated call of
        /// CloseTransaction is not possible, because the exception destroys the dataset object.</exception>
        public void CloseTransaction(bool commitData)
        {
			if(_disposed)
			{	throw new ObjectDisposedException("The object has been disposed.");	}

			// This check runs before taking _syncRoot, so each CloseTransaction must match an
			// earlier successful StartTransaction.
			if(_datasetLockCounter < 1)
			{	throw new FdtInvalidDatasetException("Transaction has not been started before.");	}

			lock(_syncRoot)
			{
				// The counter is only written back after a successful close. If the underlying
				// close throws, the counter keeps its value and the lock is still counted.
				int localLockCounter = _datasetLockCounter;
				localLockCounter--;
				// Only the outermost close reaches the underlying dataset, so commitData from
				// inner calls has no effect. For example, with two starts, the first close only
				// goes from 2 to 1 and the second close commits or discards.
				if(localLockCounter == 0)
				{
					try
					{
						if(this._originalDataset != null)
						{
							this._originalDataset.CloseTransaction(commitData);
						}
					}
					catch (FdtOperationFailedException ex)
					{
						this._dtmComponent.Logger.LogError(this, ex, "Failed to close the transaction of the dataset.");
						// The user is told only when saving fails; a failed discard is only
						// logged. The exception is passed on in both cases.
						if(commitData)
						{
							InformUserTransactionError();
						}
						throw;
					}
				}
				_datasetLockCounter = localLockCounter;
			}
        }
        /// <summary>
        /// This operation can be used, to commit all changed subsets without closing
        /// the transaction.
        /// </summary>
        public void CommitTransaction()
        {
			if(_disposed)
			{	throw new ObjectDisposedException("The object has been disposed.");	}

			try
			{
				lock(_syncRoot)
				{
					if (_originalDataset != null)
					{
						_originalDataset.CommitTransaction();
					}
				}
			}
			catch (FdtCommitTransactionFailedException ex)
			{
				this._dtmComponent.Logger.LogError(this, ex, "Failed to commit the transaction of the dataset.");
				// After logging and telling the user, the exception is still rethrown to the
				// caller.
				InformUserTransactionError();
				throw;
			}
        }
        /// <summary>
        /// Returns the dataset identifier of the dataset. This value corresponds to the data format of the dataset.
        /// </summary>
        /// <remarks>
        /// If the DTM has no dataset, it will return Guid.Empty. The identifier consists of the ManufacturerId,
        /// the DeviceClass and the DeviceNo.
        /// 
        /// The format identifier will be set when the data set will be opened using ProvideDataset() (the identifier
        /// consists of the ManufacturerId, the DeviceClass and the DeviceNo).
        /// 
        /// When an DTM persist stored data using the dataset (via SaveData), it assigns this Guid to the
        /// dataset.
        /// </remarks>
        public Guid FormatId 
        {
            get
			{
				if(_disposed)
				{	throw new ObjectDisposedException("The object has been disposed.");	}

				return _originalDataset != null ? _originalDataset.FormatId : Guid.Empty;
			}
            set
			{
				if(_disposed)
				{	throw new ObjectDisposedException("The object has been disposed.");	}

				if (_originalDataset != null)
					_originalDataset.FormatId = value;
			}
        }
        /// <summary>
        /// Returns the subsets stored in the dataset that contains instance data information.
        /// </summary>
        public IDataSubsetDictionary InstanceData 
        { 
            get
			{
				if(_disposed)
				{	throw new ObjectDisposedException("The object has been disposed.");	}

				if (_originalDataset != null)
				{
					return _originalDataset.InstanceData;
				}

				return null;
			}
        }
        /// <summary>
        /// Locks a dataset, to modify data. If modification was successful call CloseTransaction with commitData set to true to commit changes.
        /// If commitData is set to false, no changes are committed. 
        /// For recalling multiple times StartTransaction without being locked, the counter will increased as soon as StartTransaction is repeated.
        /// CloseTransaction decrease the counter, for last call, the indentification that lock is open will set, so follwoing calls will be refused.
        /// </summary>
        /// <returns>LockResult,see <see cref="Fdt.Frame.Storage.LockResult"/></returns>
        public LockResult StartTransaction()
        {
			if(_disposed)
			{	throw new ObjectDisposedException("The object has been disposed.");	}

			LockResult lockResult = new LockResult();

			lock(_syncRoot)
			{
				// Nested start: the counter grows only if the cached result says locked. Either
				// way the caller gets a copy of the last result, so a failed first lock keeps
				// reporting failure without asking the dataset again.
				if (_datasetLockCounter > 0)
				{
					if (_lastLockResult.IsLocked)
					{
						_datasetLockCounter++;
					}
					lockResult = _lastLockResult.Clone();
				}
				else if (_originalDataset != null)
				{
					// The underlying dataset is asked only when this instance holds no lock. Its
					// result is cached so that later nested starts and IsSelfLocked can use it.
					lockResult = _originalDataset.StartTransaction();

					if (lockResult.IsLocked)
					{
						_datasetLockCounter++;
					}
				
					_lastLockResult = lockResult.Clone();
				}

				// After disposal, or when no dataset is set, a default LockResult is returned.
				return lockResult;
			}
        }

        /// <summary>
        /// Event that is called when another instance of the dataset started a new transaction
        /// </summary>
        /// <example>This is useful when the data content is presented in the user interface. If
        /// the content is modified by the dataset owner, a presentation could be updated.</example>
        public event TransactionStartedEventHandler TransactionStarted
        {
            add 
			{
				if(_disposed)
				{	throw new ObjectDisposedException("The object has been disposed.");	}

				if (_originalDataset != null)
			   {
				   this._originalDataset.TransactionStarted += value;
			   }
			}
            remove 
			{
				if(_disposed)
				{	throw new ObjectDisposedException("The object has been disposed.");	}

				if (_originalDataset != null)
			   {
				   this._originalDataset.TransactionStarted -= value;
			   }
			}
        }
        /// <summary>
        /// Event that is called when another instance of the dataset committed a transaction
        /// </summary>
        /// <example>This is useful when the data content is presented in the user interface. If
        /// the content is modified by the dataset owner, a presentation could be updated.</example>
        public event TransactionCommittedEventHandler TransactionCommitted
        {
            add 
			{
				if(_disposed)
				{	throw new ObjectDisposedException("The object has been disposed.");	}

				if (_originalDataset != null)
			   {
				   this._originalDataset.TransactionCommitted += value;
			   }
			}
            remove 
			{
				if(_disposed)
				{	throw new ObjectDisposedException("The object has been disposed.");	}

				if (_originalDataset != null)
			   {
				   this._originalDataset.TransactionCommitted -= value;
			   }
			}
        }
        /// <summary>
        /// Event that is called when another instance of the dataset closed the transaction
        /// </summary>
        /// <example>This is useful when the data content is presented in the user interface. If
        /// the content is modified by the dataset owner, a presentation could be updated.</example>
        public event TransactionClosedEventHandler TransactionClosed
        {
            add 
			{ 
				if(_disposed)
				{	throw new ObjectDisposedException("The object has been disposed.");	}

				if (_originalDataset != null)
			   {
				   this._originalDataset.TransactionClosed += value;
			   }
			}
            remove 
			{ 
				if(_disposed)
				{	throw new ObjectDisposedException("The object has been disposed.");	}

				if (_originalDataset != null)
			   {
				   this._originalDataset.TransactionClosed -= value;
			   }
			}
        }
		
		#endregion

		#region ITransactionHandling events

		/// <summary>
		/// These private events only fire for changes made by other instances; the wrapped
		/// dataset's notifications pass through the On... handlers first.
		/// </summary>
		event TransactionStartedEventHandler TransactionStartedByAnotherInstanceEvent;
		event TransactionCommittedEventHandler TransactionCommittedByAnotherInstanceEvent;
		event TransactionClosedEventHandler TransactionClosedByAnOtherInstanceEvent;
		#endregion


		/// <summary>
		/// Used to register events for tracing changed done by a other user (the other instance is the only one who 
		/// can received the dataset changed event). The registered events will call OnTransactionStarted,
		/// OnTransactionClosed, and OnTransactionCommitted.
		/// </summary>
		void RegisterTransactionEvents()
		{
			// This subscribes through the public accessors, so the handlers are attached to the
			// wrapped dataset, which must already be assigned.
			this.TransactionStarted += OnTransactionStarted;
			this.TransactionClosed += OnTransactionClosed;
			this.TransactionCommitted += OnTransactionCommitted;
		}

		/// <summary>
		/// Used to unregister events for tracing changed done by a other user which was registered in RegisterTransactionEvents.
		/// </summary>
		void UnRegisterTransactionEvents()
		{
			this.TransactionStarted -= OnTransactionStarted;
			this.TransactionClosed -= OnTransactionClosed;
			this.TransactionCommitted -= OnTransactionCommitted;
		}

		/// <summary>
		/// Returns true, if the dataset is locked by this instance.
		/// </summary>
		bool IsSelfLocked()
		{
			// This instance counts as the lock holder only while its counter is positive and the
			// last lock result was successful. Notifications in that state are treated as caused
			// by this instance and are not passed on.
			return this._datasetLockCounter > 0 && this._lastLockResult.IsLocked == true;
		}
		
		/// <summary>
		/// Event for OnTransactionStarted to be send to a frame listener, which controls the visualization.
		/// </summary>
		void OnTransactionStarted()
		{
            if (!this.IsSelfLocked() && this.TransactionStartedByAnotherInstanceEvent != null)
				this.TransactionStartedByAnotherInstanceEvent();
		}
		/// <summary>
		/// Event for OnTransactionCommitted to be send to a frame listener, which controls the visualization.
		/// </summary>
		void OnTransactionCommitted(FdtList<DataSubsetInfo> subsetsChanged)
		{
			if (!this.IsSelfLocked() && this.TransactionCommittedByAnotherInstanceEvent != null)
				this.TransactionCommittedByAnotherInstanceEvent(subsetsChanged);
		}
		/// <summary>
		/// Event for OnTransactionClosed to be send to a frame listener, which controls the visualization.
		/// </summary>
		void OnTransactionClosed()
		{
            if (!this.IsSelfLocked() && this.TransactionClosedByAnOtherInstanceEvent != null)
				this.TransactionClosedByAnOtherInstanceEvent();
		}

		void InformUserTransactionError()
		{
			// The localized message is used as a format string, with the DTM's GUI label filling
			// its placeholder.
			string errorMessage = string.Format(this._resourceProvider.TranslateToken(new ResourceToken("dtmMANAGER3_Standard_Library", "Dataset_SavingDataNotPossible")), this._dtmComponent.RuntimeInformation.DtmSystemGuiLabel);
			this._dtmComponent.FrameApplication.FrameUi.ShowMessageBox(errorMessage, "Error", System.Windows.MessageBoxButton.OK);
		}
	}
}
