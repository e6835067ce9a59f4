using System;

namespace RDMSSystemEngine
{
    public static class Enums
    {
        #region General App Enums
        public enum UserRight
        {
            Read = 1,
            Create = 2,
            Update = 3,
            Delete = 4
        }

        public enum PropertyType
        {
            String = 0,
            Number = 1,
            Date = 2
        }

        public enum UdpPort
        {
            AdminPort = 12000,
            ClientPort = 12001
        }

        public enum UdpMessage
        {
            ConfigurationGet = 0,
            DbConfigData = 1,
            CheckUserLoggedIn = 2,
            UserLoggedIn = 3,
            GetServiceIp = 4,
            ServiceIp = 5,
            AnyAdminOpen = 6,
            AdminOpen = 7,
            NotifyClientForNextStep = 100,
            NotifyClientForClearStep = 101,
            NotifyClientForLockUnlockDocument = 102,
            NotifyClientForDocumentStatusChanged = 103
        }

        public enum FileMode
        {
            Api = 0,
            Network = 1,
            Local = 2
        }

        public enum AuditOperationOn
        {
            Companies = 0,
            CompaniesStorageMode = 1,
            Branches = 2,
            UserGroups = 3,
            UserGroupsAssignment = 4, 
            UserGroupOperations = 5, 
            Repositories = 6,
            ClasificationLevels = 7,
            Users = 8,
            DocumentTypes = 9,
            DocumentTypesMeta = 10,
            DocumentGroups = 11,
            DocumentGroupsUserAssignment = 12,
            OperationRight = 13,
            WorkFlow = 14,
            AdminAppLogin = 15,
            ClientAppLogin = 16,
            Documents = 17
        }

        public enum AuditOperationTypes
        {
            Create = 0,
            Update = 1,
            Delete = 2,
            Lock = 3,
            Unlock = 4,
            Sign = 5,
            Archive = 6,
            SignIn = 7,
            SignOut = 8,
            Attach = 9,
            Unattach = 10,
            Activate = 11,
            Deactivate = 12,
            WorkFlowStepDone = 13,
            InvalidSignIn = 14,
            Export = 15,
            ViewDocument = 16
        }

        public enum ArhivedState
        {
            NotArchived = -1,
            InProgress = 0,
            Success = 1,
            Error = 2
        }
        #endregion
    }
}
