/*
 * Turns the chain of tree nodes leading to a clicked item into typed references, then picks the
 * most specific one. Each node's header is a DockPanel of labels: the second label holds a numeric
 * id and the third holds a type tag. The constructor looks the id up in the DbMap collection for
 * that tag and stores the match in the field of that kind, or records the tag of a root section.
 * GetClickedItem then uses the recorded root tag to choose which fields to inspect.
 */
namespace RDMSSystemEngine
{
    using System.Linq;
    using System.Windows.Controls;

    /// <summary>
    /// The clicked item path.
    /// </summary>
    public class ClickedItemPath
    {
        #region Public Fields

        /// <summary>
        /// The branch.
        /// </summary>
        public companybranch Branch;

        /// <summary>
        /// The company.
        /// </summary>
        public company Company;

        /// <summary>
        /// The level.
        /// </summary>
        public classificationlevel Level;

        /// <summary>
        /// The document group.
        /// </summary>
        public docgroup DocGroup;

        /// <summary>
        /// The repo.
        /// </summary>
        public repository Repo;

        /// <summary>
        /// The root node.
        /// </summary>
        public string rootNode;

        /// <summary>
        /// The document type.
        /// </summary>
        public documenttype DocType;

        /// <summary>
        /// The user.
        /// </summary>
        public user User;

        /// <summary>
        /// The user group.
        /// </summary>
        public usergroup UserGroup;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ClickedItemPath"/> class.
        /// </summary>
        /// <param name="path">
        /// The path.
        /// </param>
        public ClickedItemPath(System.Collections.Generic.Stack<TreeViewItem> path)
        {
            // A null stack leaves every field null, so GetClickedItem returns null.
            if (path == null)
            {
                return;
            }

            foreach (var tItem in path)
            {
                if (tItem == null)
                {
                    continue;
                }

                // The header must be a DockPanel with at least three Label children and an integer
                // in the second, or this throws. The first label is not read.
                var DockPanelItems = (tItem.Header as DockPanel).Children.OfType<Label>().ToList();
                int id = int.Parse(DockPanelItems[1].Content.ToString());
                string type = DockPanelItems[2].Content.ToString();
                // A Stack enumerates from its top down. If two nodes share a tag, the one
                // enumerated last overwrites the field.
                switch (type)
                {
                    case "user":
                        // FirstOrDefault leaves the field null when no entry has the id, so the
                        // node counts as absent below.
                        this.User = DbMap.Users.FirstOrDefault(p => p.id == id);
                        break;
                    case "companybranch":
                        this.Branch = DbMap.Companybranches.FirstOrDefault(p => p.id == id);
                        break;
                    case "company":
                        this.Company = DbMap.Company.FirstOrDefault(p => p.id == id);
                        break;
                    case "usergroup":
                        this.UserGroup = DbMap.Usergroups.FirstOrDefault(p => p.id == id);
                        break;
                    case "repository":
                        this.Repo = DbMap.Repositories.FirstOrDefault(p => p.id == id);
                        break;
                    case "classificationlevel":
                        this.Level = DbMap.Classificationlevels.FirstOrDefault(p => p.id == id);
                        break;
                    case "docgroup":
                        this.DocGroup = DbMap.Docgroups.FirstOrDefault(p => p.id == id);
                        break;
                    case "documenttype":
                        this.DocType = DbMap.Documenttypes.FirstOrDefault(p => p.id == id);
                        break;
                    case "companiesRootNode":
                    case "repositoriesRootNode":
                    case "classificationLevelsRootNode":
                    case "docGroupsRootNode":
                    case "docTypesRootNode":
                        // Tags that match no case are ignored.
                        rootNode = type;
                        break;
                }
            }
        }

        #endregion

        #region Public Methods and Operators

        public object GetClickedItem()
        {
            // The deepest company-side object wins: User, then UserGroup, then Branch, then
            // Company. A path holding a company, one of its branches and a user returns the user.
            // With none set, the root tag itself is returned, or null when no root tag was seen.
            if (rootNode == "companiesRootNode" || rootNode == null)
            {
                if (User != null)
                {
                    return User;
                }

                if (UserGroup != null)
                {
                    return UserGroup;
                }

                if (Branch != null)
                {
                    return Branch;
                }

                if (Company != null)
                {
                    return Company;
                }

                return rootNode;
            }

            // A document type is preferred over its group. With neither set, the root tag string
            // is returned, so callers must handle a string as well as entity objects.
            if (rootNode == "docGroupsRootNode" || rootNode == "docTypesRootNode" || rootNode == null)
            {
                if (DocType != null)
                {
                    return DocType;
                }

                if (DocGroup != null)
                {
                    return DocGroup;
                }

                return rootNode;
            }

            if (rootNode == "classificationLevelsRootNode" || rootNode == null)
            {
                if (Level != null)
                {
                    return Level;
                }

                return rootNode;
            }

            if (rootNode == "repositoriesRootNode" || rootNode == null)
            {
                if (Repo != null)
                {
                    return Repo;
                }

                return rootNode;
            }

            return null;
        }

        #endregion
    }
}
