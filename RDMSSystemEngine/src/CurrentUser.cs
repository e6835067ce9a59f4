using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Windows;
using RDMSSystemEngine.Classes;

namespace RDMSSystemEngine
{
    public static class CurrentUser
    {
        private static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static user _userInfo;
        private static X509Certificate2 _certificate;
        private static List<company> _assignedCompanies;
        private static usergroup _userGroup;
        private static string _windowsUser;
        private static string _applicationUser;
        private static string computerIP;
        private static string publicIP;
        private static List<usergroupoperation> _userMainOperationsList;
        private static List<docgroup> _userDocGroupList;
        private static List<documenttype> _userDocTypeList;
        private static classificationlevel _userClassificatonLevel;

        /// <summary>
        /// Is user can create a document of selected docType?
        /// </summary>
        /// <param name="docType">docType</param>
        /// <returns>boolean</returns>
        public static bool HasCreateRightFor(documenttype docType)
        {
            // Create right is held when any operation linked to the user for this document type
            // has the id of UserRight.Create; read, update and delete work in the same way.
            return
                GetOperationListBy(docType).Select(p => p.id).Contains((long)Enums.UserRight.Create);
        }

        /// <summary>
        /// Is user can read a document of selected docType?
        /// </summary>
        /// <param name="docType">docType</param>
        /// <returns>boolean</returns>
        public static bool HasReadRightFor(documenttype docType)
        {
            return GetOperationListBy(docType).Select(p => p.id).Contains((long)Enums.UserRight.Read);
        }

        /// <summary>
        /// Is user can update a document of selected docType?
        /// </summary>
        /// <param name="docType">docType</param>
        /// <returns>boolean</returns>
        public static bool HasUpdateRightFor(documenttype docType)
        {
            return
                GetOperationListBy(docType).Select(p => p.id).Contains((long)Enums.UserRight.Update);
        }

        /// <summary>
        /// Is user can delete a document of selected docType?
        /// </summary>
        /// <param name="docType">docType</param>
        /// <returns>boolean</returns>
        public static bool HasDeleteRightFor(documenttype docType)
        {
            return
                GetOperationListBy(docType).Select(p => p.id).Contains((long)Enums.UserRight.Delete);
        }

        /// <summary>
        /// Get operation list related to current user and doctype
        /// </summary>
        /// <param name="docType">docType if null then searches all relations of the current user</param>
        /// <returns>list of operations</returns>
        private static List<usergroupoperation> GetOperationListBy(documenttype docType)
        {
            // A failed query is logged and yields an empty list, so every Has...RightFor check
            // then returns false instead of throwing.
            try
            {
                // With a document type, only relations for that type count; with null, relations
                // for every document type of the user are joined, so a right held for any type is
                // found.
                if (docType != null)
                    return (from relations in Global.RdmsContext.user_2_docGroups
                            join operations in Global.RdmsContext.usergroupoperations
                                on relations.role_id equals operations.id

                            where relations.user_id == CurrentUser.UserInfo.id &&
                                  relations.documentType_is == docType.id

                            select operations).ToList();
                else
                    return (from relations in Global.RdmsContext.user_2_docGroups
                            join operations in Global.RdmsContext.usergroupoperations
                                on relations.role_id equals operations.id

                            where relations.user_id == CurrentUser.UserInfo.id
                            select operations).ToList();
            }
            catch (Exception ex)
            {
                // Logs only the declaring type name; the operation and document type are not
                // recorded.
                log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, ex);
                return new List<usergroupoperation>();
            }
        }
        #region Public Properties
        /// <summary>
        /// User information
        /// </summary>
        public static user UserInfo
        {
            get
            {
                // Never returns null: after LogOff sets null, the next read creates an empty user,
                // so callers checking for null here never see it.
                if (_userInfo == null) _userInfo = new user();
                return _userInfo;
            }
            set
            {
                _userInfo = value;
            }
        }

        /// <summary>
        /// User Certificate
        /// </summary>
        public static X509Certificate2 Certificate
        {
            get
            {
                return _certificate;
            }
            set
            {
                _certificate = value;
            }
        }

        /// <summary>
        /// List of company which has assigned to current user
        /// </summary>
        public static List<company> AssignedCompanies
        {
            get
            {
                if (_assignedCompanies == null) _assignedCompanies = new List<company>();
                return _assignedCompanies;
            }
            set
            {
                _assignedCompanies = value;
            }
        }

        /// <summary>
        /// Current Users user group
        /// </summary>
        public static usergroup UserGroup
        {
            get
            {
                try
                {
                    // Loaded once from the database and cached; a failed query is logged and
                    // leaves null, so the next read tries again.
                    if (_userGroup == null)
                        _userGroup =
                            Global.RdmsContext.usergroups.FirstOrDefault(p => p.id == UserInfo.user_group_id);
                }
                catch (Exception ex)
                {
                    log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, ex);
                }
                return _userGroup;
            }
            set
            {
                _userGroup = value;
            }
        }

        /// <summary>
        /// Current user full name as first_name + " " + last_name
        /// </summary>
        public static string FullUserName
        {
            get
            {
                // Missing first or last name collapses to the other one after Trim; both empty
                // gives null rather than an empty string.
                string name = ((UserInfo == null ? string.Empty : UserInfo.first_name) + " " + (UserInfo == null ? string.Empty : UserInfo.last_name)).Trim();
                return string.IsNullOrEmpty(name) ? null : name;
            }
        }

        /// <summary>
        /// Windows user
        /// </summary>
        public static string WindowsUser
        {
            get { return WindowsIdentity.GetCurrent().Name; }
        }

        /// <summary>
        /// Application user using CLR
        /// </summary>
        public static string ApplicationUser
        {
            get { return Environment.UserName; }
        }

        /// <summary>
        /// Assigned private IP addresses, taken from UdpInterface
        /// </summary>
        public static string ComputerIP
        {
            get
            {
                // Cached after the first non-empty result; an empty result is looked up again on
                // every read.
                if (string.IsNullOrEmpty(computerIP))
                    computerIP = string.Join("; ", UdpInterface.GetHostIp());
                return computerIP;
            }
        }

        /// <summary>
        /// Assigned public IP address, taken from UdpInterface
        /// </summary>
        public static string PublicIP
        {
            get
            {
                // Cached like ComputerIP; an empty result causes a new lookup on every read.
                if (string.IsNullOrEmpty(publicIP))
                    publicIP = UdpInterface.PublicIPAddressAsString();
                return publicIP;
            }
        }
        /// <summary>
        /// Main operations list
        /// </summary>
        public static List<usergroupoperation> UserMainOperationsList
        {
            get
            {
                try
                {
                    // Cached on first success; depends on UserGroup, so a null group throws inside
                    // the try and is logged, leaving the list null and returned as null.
                    if (_userMainOperationsList == null)
                        _userMainOperationsList = (from relations in Global.RdmsContext.usergroup2usergrop
                                                   join operations in Global.RdmsContext.usergroupoperations 
                                                   on relations.UserGroupOperations_id equals operations.id 

                                                   where relations.UserGroup_id == UserGroup.id

                                                   select operations).ToList();
                }
                catch (Exception ex)
                {
                    log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, ex);
                }
                // May return null when the query failed, unlike the list properties that create an
                // empty list.
                return _userMainOperationsList;
            }
            set
            {
                _userMainOperationsList = value;
            }
        }
        /// <summary>
        /// List of document group which has assigned to current user
        /// </summary>
        public static List<docgroup> UserDocGroupList
        {
            get
            {
                if (_userDocGroupList == null) _userDocGroupList = new List<docgroup>();
                return _userDocGroupList;
            }
            set
            {
                _userDocGroupList = value;
            }
        }

        /// <summary>
        /// List of docType which has assigned to current user
        /// </summary>
        public static List<documenttype> UserDocTypeList
        {
            get
            {
                if (_userDocTypeList == null) _userDocTypeList = new List<documenttype>();
                return _userDocTypeList;
            }
            set
            {
                _userDocTypeList = value;
            }
        }

        /// <summary>
        /// User classification level
        /// </summary>
        public static classificationlevel UserClassificatonLevel
        {
            get
            {
                if (_userClassificatonLevel == null) _userClassificatonLevel = new classificationlevel();
                return _userClassificatonLevel;
            }
            set
            {
                _userClassificatonLevel = value;
            }
        }

        /// <summary>
        /// Is admin
        /// </summary>
        public static bool IsAdmin
        {
            // UserInfo is never null here, so after LogOff both flags read from a fresh empty
            // user.
            get { return (UserInfo != null) && UserInfo.admin; }
        }

        /// <summary>
        /// Is super admin
        /// ONLY super_admin = 1
        /// </summary>
        public static bool IsSuperAdmin
        {
            get { return (UserInfo != null) && UserInfo.super_admin; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// To log off by restore to default values all user related things
        /// </summary>
        public static void LogOff()
        {
            // Setting these to null makes the getters rebuild empty or reloaded values on next
            // read; UserDocTypeList and UserClassificatonLevel keep their values across log off.
            UserInfo = null;
            AssignedCompanies = null;
            UserGroup = null;
            UserMainOperationsList = null;
            UserDocGroupList = null;
        }
        #endregion
    }
}
