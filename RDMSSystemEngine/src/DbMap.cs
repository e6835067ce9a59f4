/*
 * Loads whole tables from the shared context in Global.RdmsContext into lists, through static
 * read-only properties, one per entity set. Every getter follows the same steps: test its Changed
 * flag together with cacheEnabled, otherwise run the query, store the list in the backing field,
 * clear the flag and return the list. cacheEnabled is a readonly false, so that early return never
 * fires and every read queries the database again. Errors are logged and become an empty list that
 * is not stored. This includes the NullReferenceException thrown when RdmsContext returned null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using System.Reflection;

namespace RDMSSystemEngine
{
    public static class DbMap
    {
        /// <summary>
        /// Logger named after DbMap. Each getter's error entry passes the type name as the message
        /// and attaches the exception.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Readonly and false, so every "&amp;&amp; cacheEnabled" test below fails and the backing
        /// lists only hold the last result. If caching is turned on, whoever writes a table must
        /// set its Changed flag back to true, or the next read returns the old list.
        /// </summary>
        private static readonly bool cacheEnabled = false;

        /// <summary>
        /// Per-table dirty flags, public so other code can mark a table as modified. They start
        /// true so that the first read loads, and each successful load sets its own flag to false.
        /// </summary>
        public static bool UsersChanged = true;
        public static bool UserGroupsChanged = true;
        public static bool User2GroupsChanged = true;
        public static bool UserGroupOperationsChanged = true;
        public static bool CompanyChanged = true;
        public static bool CompanySettingsChanged = true;
        public static bool CompanyBranchesChanged = true;
        public static bool DocGroupsChanged = true;
        public static bool User2DocGroupsChanged = true;
        public static bool DocGroupMemberChanged = true;
        public static bool DocGroupTypesChanged = true;
        public static bool DocumentTypesChanged = true;
        public static bool DocTypesMetaChanged = true;
        public static bool ClassificationLevelsChanged = true;
        public static bool RepositoriesChanged = true;
        public static bool DocumentsChanged = true;
        public static bool Usergroup2UsergropChanged = true;

        /// <summary>
        /// This is the flag the Usergroupoperations getter reads and clears. Its casing differs
        /// from UserGroupOperationsChanged above, so the two are separate fields.
        /// </summary>
        public static bool UsergroupoperationsChanged = true;

        static List<user> _users = new List<user>();
        /// <summary>
        /// All rows of the users set. The caller receives the same list instance that is kept in
        /// _users, so editing it edits the stored list until the next read replaces it.
        /// </summary>
        public static List<user> Users
        {
            get
            {
                if (UsersChanged == false && cacheEnabled)
                    return _users;
                try
                {
                    // ToList runs the query at this point, so a failed connection throws inside
                    // this try instead of later in the caller's enumeration.
                    _users = Global.RdmsContext.users.ToList<user>();
                    UsersChanged = false;
                    return _users;
                }
                catch (Exception e)
                {
                    // Inside a getter, GetCurrentMethod is the accessor itself and its declaring
                    // type is DbMap, so the logged message is "DbMap" in every getter. Only the
                    // attached exception shows which table failed.
                    log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, e);
                    // The fresh empty list leaves _users and UsersChanged untouched, so a failed
                    // load looks the same to callers as an empty table.
                    return new List<user>();
                }   
            }
        }

        //###############################################################################

        static List<usergroup2usergrop> _usergroup2Usergrop = new List<usergroup2usergrop>();
        /// <summary>
        /// Same load steps as Users, over the usergroup2usergrop set, guarded by
        /// Usergroup2UsergropChanged.
        /// </summary>
        public static List<usergroup2usergrop> Usergroup2Usergrop
        {
            get
            {
                if (Usergroup2UsergropChanged == false && cacheEnabled)
                    return _usergroup2Usergrop;
                try
                {
                    _usergroup2Usergrop = Global.RdmsContext.usergroup2usergrop.ToList<usergroup2usergrop>();
                    Usergroup2UsergropChanged = false;
                    return _usergroup2Usergrop;
                }
                catch (Exception e)
                {
                    log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, e);
                    return new List<usergroup2usergrop>();
                }   
            }
        }

        //###############################################################################

        static List<usergroup> _usergroupsTbl = new List<usergroup>();
        /// <summary>
        /// Loads the usergroups set, guarded by UserGroupsChanged.
        /// </summary>
        public static List<usergroup> Usergroups
        {
            get
            {
                if (UserGroupsChanged == false && cacheEnabled)
                    return _usergroupsTbl;
                try
                {
                    _usergroupsTbl = Global.RdmsContext.usergroups.ToList<usergroup>();
                    UserGroupsChanged = false;
                    return _usergroupsTbl;
                }
                catch (Exception e)
                {
                    log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, e);
                    return new List<usergroup>();
                }   
            }
        }

        //###############################################################################

        static List<user2docgroups> _user2DocgroupsTbl = new List<user2docgroups>();
        /// <summary>
        /// Loads the user2docgroups set, guarded by User2DocGroupsChanged.
        /// </summary>
        public static List<user2docgroups> User2Docgroups
        {
            get
            {
                try
                {
                    // Unlike the other getters, the cache test sits inside the try. It only reads
                    // two booleans, so the behaviour is the same.
                    if (User2DocGroupsChanged == false && cacheEnabled)
                        return _user2DocgroupsTbl;
                    _user2DocgroupsTbl = Global.RdmsContext.user2docgroups.ToList<user2docgroups>();
                    User2DocGroupsChanged = false;
                    return _user2DocgroupsTbl;
                }
                catch (Exception e)
                {
                    log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, e);
                    return new List<user2docgroups>();
                }    
            }
        }

        //###############################################################################

        static List<docgroup> _docgroupsTbl = new List<docgroup>();
        /// <summary>
        /// Loads the docgroups set, guarded by DocGroupsChanged.
        /// </summary>
        public static List<docgroup> Docgroups
        {
            get
            {
                if (DocGroupsChanged == false && cacheEnabled)
                    return _docgroupsTbl;
                try
                {
                    _docgroupsTbl = Global.RdmsContext.docgroups.ToList<docgroup>();
                    DocGroupsChanged = false;
                    return _docgroupsTbl;
                }
                catch (Exception e)
                {
                    log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, e);
                    return new List<docgroup>();
                }
            }
        }
        //###############################################################################

        static List<docgrouptype> _docgroupstypesTbl = new List<docgrouptype>();
        /// <summary>
        /// Loads the docgrouptypes set, guarded by DocGroupTypesChanged.
        /// </summary>
        public static List<docgrouptype> Docgroupstypes
        {
            get
            {
                if (DocGroupTypesChanged == false && cacheEnabled)
                    return _docgroupstypesTbl;
                try
                {
                    _docgroupstypesTbl = Global.RdmsContext.docgrouptypes.ToList<docgrouptype>();
                    DocGroupTypesChanged = false;
                    return _docgroupstypesTbl;
                }
                catch (Exception e)
                {
                    log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, e);
                    return new List<docgrouptype>();
                }
            }
        }

        //###############################################################################

        static List <documenttype> _documenttypesTbl= new List<documenttype>();
        /// <summary>
        /// Loads the documenttypes set, guarded by DocumentTypesChanged.
        /// </summary>
        public static List<documenttype> Documenttypes
        {
            get
            {
                if (DocumentTypesChanged == false && cacheEnabled)
                    return _documenttypesTbl;
                try
                {
                    _documenttypesTbl = Global.RdmsContext.documenttypes.ToList<documenttype>();
                    DocumentTypesChanged = false;
                    return _documenttypesTbl;
                }
                catch (Exception e)
                {
                    log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, e);
                    return new List<documenttype>();
                }
            }
        }

        //###############################################################################

        static List<classificationlevel> _classificationlevelsTbl = new List<classificationlevel>();
        /// <summary>
        /// Loads the classification levels, highest level number first.
        /// </summary>
        public static List<classificationlevel> Classificationlevels
        {
            get
            {
                if (ClassificationLevelsChanged == false && cacheEnabled)
                    return _classificationlevelsTbl;
                try
                {
                    // The descending sort on lvl_nr is part of the query and runs before ToList,
                    // so index 0 holds the largest lvl_nr. For example, stored levels 1, 3, 2 come
                    // back as 3, 2, 1.
                    _classificationlevelsTbl = Global.RdmsContext.classificationlevels.OrderByDescending(p => p.lvl_nr).ToList<classificationlevel>();
                    ClassificationLevelsChanged = false;
                    return _classificationlevelsTbl;
                }
                catch (Exception e)
                {
                    log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, e);
                    return new List<classificationlevel>();
                }
            }
        }

        //###############################################################################

        static List<company> _companyTbl = new List<company>();
        /// <summary>
        /// The only getter filtered per user: it returns only the companies whose id also appears
        /// in CurrentUser.AssignedCompanies. The result therefore depends on who is current when it
        /// is read.
        /// </summary>
        public static List<company> Company
        {
            get
            {
                if (CompanyChanged == false && cacheEnabled)
                    return _companyTbl;
                try
                {
                    // Inner join on id. An assigned company with no matching row in companies is
                    // dropped. An id listed twice in AssignedCompanies yields the same company
                    // twice, because a join emits one result per matching pair.
                    var aceesibleComp = (from availableComp in CurrentUser.AssignedCompanies
                        join existingComp in Global.RdmsContext.companies on availableComp.id equals existingComp.id
                        select existingComp);
                    // The join above is only a query definition; ToList runs it here, so any
                    // failure in either source is caught below.
                    _companyTbl = aceesibleComp.ToList<company>();
                    CompanyChanged = false;
                    return _companyTbl;
                }
                catch (Exception e)
                {
                    log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, e);
                    return new List<company>();
                }
            }
        }

        //###############################################################################

        static List<companybranch> _companybranchesTbl = new List<companybranch>();
        /// <summary>
        /// Loads the companybranches set, guarded by CompanyBranchesChanged.
        /// </summary>
        public static List<companybranch> Companybranches
        {
            get
            {
                if (CompanyBranchesChanged == false && cacheEnabled)
                    return _companybranchesTbl;
                try
                {
                    _companybranchesTbl = Global.RdmsContext.companybranches.ToList<companybranch>();
                    CompanyBranchesChanged = false;
                    return _companybranchesTbl;
                }
                catch (Exception e)
                {
                    log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, e);
                    return new List<companybranch>();
                }
            }
        }

        //###############################################################################

        static List<companysetting> _companysettingsTbl = new List<companysetting>();
        /// <summary>
        /// Loads the companysettings set, guarded by CompanySettingsChanged.
        /// </summary>
        public static List<companysetting> Companysettings
        {
            get
            {
                if (CompanySettingsChanged == false && cacheEnabled)
                    return _companysettingsTbl;
                try
                {
                    _companysettingsTbl = Global.RdmsContext.companysettings.ToList<companysetting>();
                    CompanySettingsChanged = false;
                    return _companysettingsTbl;
                }
                catch (Exception e)
                {
                    log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, e);
                    return new List<companysetting>();
                }
            }
        }

        //###############################################################################

        static List<usergroupoperation> _usergroupoperationsTbl = new List<usergroupoperation>();
        /// <summary>
        /// Loads the usergroupoperations set, guarded by UsergroupoperationsChanged.
        /// </summary>
        public static List<usergroupoperation> Usergroupoperations
        {
            get
            {
                if (UsergroupoperationsChanged == false && cacheEnabled)
                    return _usergroupoperationsTbl;
                try
                {
                    _usergroupoperationsTbl = Global.RdmsContext.usergroupoperations.ToList<usergroupoperation>();
                    UsergroupoperationsChanged = false;
                    return _usergroupoperationsTbl;
                }
                catch (Exception e)
                {
                    log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, e);
                    return new List<usergroupoperation>();
                }
            }
        }

        //###############################################################################
        static List<repository> _repositoriesTbl = new List<repository>();
        /// <summary>
        /// Loads the repositories set, guarded by RepositoriesChanged.
        /// </summary>
        public static List<repository> Repositories
        {
            get
            {
                if (RepositoriesChanged == false && cacheEnabled)
                    return _repositoriesTbl;
                try
                {
                    _repositoriesTbl = Global.RdmsContext.repositories.ToList<repository>();
                    RepositoriesChanged = false;
                    return _repositoriesTbl;
                }
                catch (Exception e)
                {
                    log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, e);
                    return new List<repository>();
                }
            }
        }

    }
}
