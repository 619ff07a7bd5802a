using System.Collections.Generic;
using Fdt;
using SydaRio.DtmManager.Parameter;
using SydaRio.DtmManager.Parameter.Types;

namespace SydaRio.DtmManager.UserManagement
{
    /// <summary>
    /// This class implements all user permission configurations like Functions permission, Parameter permission, online operation permission.
    /// This is the base class for all vendor specific permission configurations class.
    /// </summary>
    public class DefaultUserPermission : IUserPermission, IOnlineOperationPermission, IParameterAccessPermission, IFunctionPermission
    {
        #region constants

        /// <summary>
        /// Property ids read from parameters. Ids 6, 10, 11 and 12 mark a parameter as online; 7
        /// and 8 control visibility and edit mode.
        /// </summary>
        private const ushort ValueBindingPropertyId = 6;
        private const ushort VisiblePropertyId = 7;
        private const ushort InEditModePropertyId = 8;
        private const ushort XmlPathPropertyId = 10;
        private const ushort SymbolAccessPropertyId = 11;
        private const ushort OpcDaPathPropertyId = 12;

        #endregion

        #region fields

        /// <summary>
        /// Stays null until SetUpUserPermission is called; CanPerformUpload, CanPerformDownload and
        /// IsChangeable dereference it, so setup must come first.
        /// </summary>
        private UserInfo _userInfo;
        private List<string> _changeableInstanceDataList;
        private List<string> _changeableDeviceDataList;
        private List<string> _hiddenOfflineParameters;
        private List<string> _hiddenOnlineParameters;

        #endregion

        #region properties

        /// <summary>
        /// Gets the user information.
        /// </summary>
        protected UserInfo UserInformation
        {
            get { return _userInfo; }
        }

        /// <summary>
        /// Represents list of writable instance parameter ids.
        /// </summary>
        protected List<string> ChangeableInstanceDataList
        {
            get
            {
                // The lists are created lazily, so derived classes can read or fill them without
                // any prior initialisation; an untouched list acts as empty.
                if (_changeableInstanceDataList == null)
                {
                    _changeableInstanceDataList = new List<string>();
                }
                return _changeableInstanceDataList;
            }
        }

        /// <summary>
        /// Represents list of writable device parameter ids.
        /// </summary>
        protected List<string> ChangeableDeviceDataList
        {
            get
            {
                if (_changeableDeviceDataList == null)
                {
                    _changeableDeviceDataList = new List<string>();
                }
                return _changeableDeviceDataList;
            }
        }


        /// <summary>
        /// Represents list of hidden instance parameter ids.
        /// </summary>
        protected List<string> HiddenOfflineParameters
        {
            get
            {
                if (_hiddenOfflineParameters == null)
                {
                    _hiddenOfflineParameters = new List<string>();
                }
                return _hiddenOfflineParameters;
            }
        }

        /// <summary>
        ///  Represents list of hidden device parameter ids.
        /// </summary>
        protected List<string> HiddenOnlineParameters
        {
            get
            {
                if (_hiddenOnlineParameters == null)
                {
                    _hiddenOnlineParameters = new List<string>();
                }
                return _hiddenOnlineParameters;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Sets up the user permission with the specified user information.
        /// </summary>
        /// <param name="userInfo">The user information.</param>
        public virtual void SetUpUserPermission(UserInfo userInfo)
        {
            if (userInfo == null)
            {
                throw new System.ArgumentNullException("userInfo");
            }
            _userInfo = userInfo;
        }

        /// <summary>
        /// Indicate whether user has access to function.
        /// </summary>
        /// <param name="functionId">function identifier</param>
        /// <returns>It returns true if user has permission to perform function, false otherwise.</returns>
        public virtual bool HasAccessToFunction(int functionId)
        {
            // The default grants every function to every user level; derived classes narrow this
            // by overriding.
            return true;
        }

        /// <summary>
        /// Indicate whether user can perform upload configuration.
        /// </summary>
        /// <returns>It returns true if upload permission available, false otherwise.</returns>
        public virtual bool CanPerformUpload()
        {
            // Only the Maintenance level may upload; every other level, including any level added
            // later, is refused.
            if (_userInfo.Level == UserInfo.UserLevel.Maintenance)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Indicate whether user can perform download configuration.
        /// </summary>
        /// <returns>It returns true if download permission available, false otherwise.</returns>
        public virtual bool CanPerformDownload()
        {
            if (_userInfo.Level == UserInfo.UserLevel.Maintenance)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Mark the parameter as changeable.
        /// </summary>
        /// <param name="parameter">parameter</param>
        public virtual void SetChangeable(IParameter parameter)
        {
            if (parameter == null)
            {
                return;
            }
            // The list a parameter lands in depends on the same online test that IsChangeable
            // uses, so both must keep agreeing. Repeated calls add duplicate ids, which Contains
            // tolerates.
            if (IsOnlineParameter(parameter))
            {
                ChangeableDeviceDataList.Add(parameter.Id);
            }
            else
            {
                ChangeableInstanceDataList.Add(parameter.Id);
            }
        }


        /// <summary>
        /// Indicate whether parameter can be changeable.
        /// </summary>
        /// <param name="parameter">parameter</param>
        /// <returns>It returns true if parameter is changeable, false otherwise.</returns>
        public virtual bool IsChangeable(IParameter parameter)
        {
            if (parameter == null)
            {
                return false;
            }

            // Observers can never edit, whatever the lists or the parameter's edit-mode property
            // say.
            if (UserInformation.Level == UserInfo.UserLevel.Observer)
            {
                return false;
            }

            var isOnlineParameter = IsOnlineParameter(parameter);
            // Only Operators are restricted by the changeable lists; other levels such as
            // Maintenance skip straight to the edit-mode check.
            if (UserInformation.Level == UserInfo.UserLevel.Operator)
            {
                if(isOnlineParameter == true)
                {
                    if (!(ChangeableDeviceDataList.Contains(parameter.Id)))
                    {
                        return false;
                    }
                }
                else
                {
                    // For instance data
                    if (!(ChangeableInstanceDataList.Contains(parameter.Id)))
                    {
                        return false;
                    }
                }
            }
            // Even when allowed by level and list, the parameter must carry edit-mode property 8
            // set to true. A parameter lacking the property is never changeable.
            return parameter.HasProperty(InEditModePropertyId) && parameter.GetProperty<bool>(InEditModePropertyId);
        }

        /// <summary>
        /// Indicate whether parameter visible to user.
        /// </summary>
        /// <param name="parameter">parameter</param>
        /// <returns>It returns true if visible to user, false otherwise.</returns>
        public virtual bool IsVisible(IParameter parameter)
        {
            if (parameter == null)
            {
                return false;
            }

            // A missing Visible property counts as hidden, so a parameter must explicitly carry
            // property 7 set to true to be shown.
            bool property = false;
            if (parameter.HasProperty(VisiblePropertyId))
            {
                property = parameter.GetProperty<bool>(VisiblePropertyId);
            }
            if (!property)
            {
                return false;
            }

            // The online check chooses which hidden list applies; an id hidden only in the other
            // list stays visible.
            if (IsOnlineParameter(parameter))
            {
                return !HiddenOnlineParameters.Contains(parameter.Id);
            }

            return (!HiddenOfflineParameters.Contains(parameter.Id));
        }

        /// <summary>
        /// Indicate whether parameter is online parameter.
        /// </summary>
        /// <param name="parameter">parameter</param>
        /// <returns>It returns true if online parameter, false otherwise.</returns>
        protected bool IsOnlineParameter(IParameter parameter)
        {
            // Any one of the value-binding, XML-path, symbol-access or OPC DA path properties
            // makes a parameter online; a parameter with none of them is treated as instance
            // (offline) data. The parameter must be non-null.
            return parameter.HasProperty(ValueBindingPropertyId)
                   || parameter.HasProperty(XmlPathPropertyId)
                   || parameter.HasProperty(SymbolAccessPropertyId)
                   || parameter.HasProperty(OpcDaPathPropertyId);
        }
        #endregion
    }
}
