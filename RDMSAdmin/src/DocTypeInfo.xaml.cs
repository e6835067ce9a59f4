/*
 * Edits one document type's name and its list of metadata properties, using the shared
 * Global.RdmsContext. CollectInfo must run first: it sets SelectedItem (null for a new type),
 * clears pending additions and fills the list with the type's tracked property entities. The
 * property buttons rename those entities in place, mark them for removal or collect new ones in
 * _addedMeta. btnSave validates the name, saves the type through DbMethods, audits a rename of an
 * existing type, then attaches the new properties and calls SaveChanges. OnSavingStarted,
 * OnSavingError and OnSaved report each stage to the host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using log4net;
using RDMSSystemEngine;
using RDMSSystemEngine.Classes;
using static RDMSSystemEngine.Enums;

namespace RDMSAdmin
{
    /// <summary>
    /// Interaction logic for DocTypeInfo.xaml
    /// </summary>
    public partial class DocTypeInfo
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Events

        /// <summary>
        /// Raised with the saved documenttype as sender, after the type and any new properties are
        /// stored.
        /// </summary>
        public event EventHandler OnSaved;
        /// <summary>
        /// The sender here is a message string, not this control.
        /// </summary>
        public event EventHandler OnSavingStarted;
        /// <summary>
        /// Raised with a null sender when the type save returns null or saving the new properties
        /// throws.
        /// </summary>
        public event EventHandler OnSavingError;

        #endregion

        #region Fields

        /// <summary>
        /// Null means the form is creating a new type. CollectInfo sets it from the clicked path.
        /// </summary>
        public documenttype SelectedItem;
        private bool _formValidated;
        private List<doctypesmeta> _meta = new List<doctypesmeta>();
        /// <summary>
        /// Properties created since the last CollectInfo that are not yet in the context. btnSave
        /// gives them the type's id before adding them.
        /// </summary>
        private List<doctypesmeta> _addedMeta = new List<doctypesmeta>();
        private bool _isNew; //indicates whether the selected item is new
        private Admin parentWindow;

        #endregion

        #region Constructor

        public DocTypeInfo()
        {
            InitializeComponent();
            Utilities.SetLanguageDictionary(this, AdminGlobal.dict);
        }

        #endregion

        #region Public Methods

        public void SetParentWindow(Admin _parentWindow)
        {
            parentWindow = _parentWindow;
        }

        /// <summary>
        /// isNewItem affects only the duplicate-name check. Whether the save inserts or updates
        /// depends only on whether path.DocType is null.
        /// </summary>
        public void CollectInfo(ClickedItemPath path, bool isNewItem = false, Admin _parentWindow = null)
        {
            // Resetting here drops unsaved additions made while a previous type was shown.
            _addedMeta = new List<doctypesmeta>();
            if(_parentWindow != null)
                SetParentWindow(_parentWindow);
            SelectedItem = path.DocType;
            _isNew = isNewItem;
            txtName.Text = (SelectedItem != null) ? SelectedItem.name : null;

            docTypePropertyList.Items.Clear();
            if (SelectedItem != null)
            {
                var typeProperties =
                    Global.RdmsContext.doctypesmetas.Where(p => p.doc_type_id == SelectedItem.id).ToList();

                // These rows are only marked for removal on the shared context. They leave the
                // database at the next SaveChanges.
                var toRemove = typeProperties.Where(n => n.meta_name == null);
                foreach (var t in toRemove)
                {
                    Global.RdmsContext.doctypesmetas.Remove(t);
                }

                _meta =
                    Global.RdmsContext.doctypesmetas.Where(p => p.doc_type_id == SelectedItem.id).ToList();

                // The list holds the tracked entity objects themselves, so a rename in
                // btApplyProperty changes the entity directly.
                foreach (doctypesmeta dtm in _meta)
                {
                    docTypePropertyList.Items.Add(dtm);
                }
            }
        }

        #endregion

        #region Event Methods

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // A null SelectedItem means a new type. Its previous name is then null, and the save
            // call passes true so the type is inserted rather than updated.
            var record = SelectedItem ?? new documenttype();

            // The old name is captured before the new name overwrites it, because the audit entry
            // needs both the old and the new name.
            var previousTypeName = record.name;

            // Called directly because ValidateForm is also the name box's TextChanged handler. It
            // refreshes _formValidated before the check.
            ValidateForm(null, null);
            if (!_formValidated)
                return;

            if (OnSavingStarted != null)
                OnSavingStarted("Se salvează salvează " + txtName.Text, new EventArgs());

            record.name = txtName.Text;

            // null signals a database error. false ends the save without raising any event or
            // showing a message.
            var result = DbMethods.AddUpdateDeleteDocType(record, SelectedItem == null);

            if (result == null)
            {
                if (OnSavingError != null)
                    OnSavingError(null, new EventArgs());
                ShowDatabaseErrorMessage();
            }
            else
            {
                if (result.Value)
                {
                    // Only saved edits of an existing type are audited. The old and new names are
                    // filled in only when the name actually changed, otherwise both are null.
                    if(SelectedItem != null)
                        AuditManager.AddAuditEntry(AuditOperationOn.DocumentTypes,
                                           AuditOperationTypes.Update,
                                           0, 0, 0,
                                           previousTypeName,
                                           previousTypeName != txtName.Text ? previousTypeName : null,
                                           previousTypeName != txtName.Text ? txtName.Text : null,
                                           applyChanges: true);

                    if (_addedMeta.Any())
                    {
                        try
                        {
                            for(int i = 0; i < _addedMeta.Count(); i++)
                            {
                                // A property added while the type was new carries doc_type_id 0.
                                // It takes record.id here.
                                _addedMeta[i].doc_type_id = record.id;
                                Global.RdmsContext.doctypesmetas.Add(_addedMeta[i]);
                            }
                            // This also commits every other pending change on the shared context,
                            // such as earlier renames and removals.
                            Global.RdmsContext.SaveChanges();
                        }
                        catch
                        {
                            if (OnSavingError != null)
                                OnSavingError(null, new EventArgs());
                            ShowDatabaseErrorMessage();
                            // Returning here keeps OnSaved from being raised after a failed
                            // property save.
                            return;
                        }
                    }
                    if (OnSaved != null)
                        OnSaved(record, new EventArgs());
                }
            }
        }

        private void ValidateForm(object sender, TextChangedEventArgs e)
        {
            // Trim makes a name of only spaces count as empty.
            if (string.IsNullOrEmpty(txtName.Text.Trim()))
            {
                txtNameErr.Text = " *";
                _formValidated = false;
            }
            else
            {
                txtNameErr.Text = string.Empty;
                _formValidated = true;
            
                // An edited type is left out of the comparison, so keeping its own name is not a
                // duplicate. For example, type 5 named "Invoice" may stay "Invoice", but a new
                // type named "Invoice" is rejected.
                if (DbMap.Documenttypes.Where(p => _isNew || SelectedItem == null || p.id != SelectedItem.id).Select(p => p.name).Contains(txtName.Text.Trim()))
                {
                    txtNameErr.Text = (string)this.Resources["msgDuplicate"];
                    _formValidated = false;
                }
                else
                {
                    txtNameErr.Text = string.Empty;
                    _formValidated = true;
                }
            }

            // Save stays disabled until the name passes both checks.
            btnSave.IsEnabled = _formValidated;
        }

        private void ShowDatabaseErrorMessage()
        {
            OnTopInfoWindow.Show((string)this.Resources["admin_DbError"],
                                 MessageBoxButton.OK, Window.GetWindow(this));
        }

        #region Properties events

        private void btnAddNewProperty_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the selection raises SelectionChanged, which hides the name box and
            // disables Apply. The lines below run after that handler and reverse it.
            docTypePropertyList.SelectedIndex = -1;
            propertyName.Visibility = Visibility.Visible;
            propertyName.Focus();
            btApplyProperty.IsEnabled = true;
            btnAddNewProperty.IsEnabled = false;

            // If the box held text, this raises propertyName_TextChanged, which disables Apply
            // again until something is typed.
            propertyName.Text = string.Empty;
        }

        private void btnDelProperty_Click(object sender, RoutedEventArgs e)
        {
            if (docTypePropertyList.SelectedIndex == -1)
            {
                return;
            }
            doctypesmeta item = docTypePropertyList.SelectedItem as doctypesmeta;
            // The confirmation shows the property's current name. Answering anything but Yes
            // leaves the property in place.
            if (item != null)
            {
                if (OnTopInfoWindow.Show("Doriti sa stergeti  '" + item.meta_name + "'?", MessageBoxButton.YesNo,
                                         Window.GetWindow(this)) != MessageBoxResult.Yes)
                    return;
            }
            // The item leaves the list right away, but the database row is deleted only on the
            // next SaveChanges. A property added since the last save is only dropped from
            // _addedMeta; the context removal then throws, which is ignored.
            docTypePropertyList.Items.Remove(docTypePropertyList.SelectedItem);
            _addedMeta.Remove(item);
            try
            {
                Global.RdmsContext.doctypesmetas.Remove(item);
            }
            catch { }
        }

        private void btApplyProperty_Click(object sender, RoutedEventArgs e)
        {
            // With a property selected, Apply renames the existing entity. The change reaches the
            // database only at the next SaveChanges on the context.
            if (docTypePropertyList.SelectedIndex != -1)
            {
                doctypesmeta item = docTypePropertyList.SelectedItem as doctypesmeta;
                if (item != null)
                {
                    item.meta_name = propertyName.Text;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(propertyName.Text.Trim()))
                {
                    OnTopInfoWindow.Show("Numele proprietăţii trebuie sa conţină un cel puţin un caracter",
                                         MessageBoxButton.OK, Window.GetWindow(this));
                    return;
                }

                // The created time is a Unix timestamp taken from local time. doc_type_id is 0 for
                // a type not yet saved.
                doctypesmeta item = new doctypesmeta()
                                        {
                                            meta_name = propertyName.Text,
                                            doc_type_id = SelectedItem != null ? SelectedItem.id : 0,
                                            created = Time.ToUnixTimestamp(DateTime.Now)
                                        };
                docTypePropertyList.Items.Add(item);
                // Selecting the new item raises SelectionChanged, which reloads its name into the
                // box and disables Apply. A later Apply therefore renames this item and does not
                // add a second one.
                docTypePropertyList.SelectedItem = item;
                docTypePropertyList.ScrollIntoView(item);
                _addedMeta.Add(item);
            }
        }

        #endregion

        private void docTypePropertyList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting a property opens its name for editing. Apply stays disabled until the text
            // changes (propertyName_TextChanged).
            if (docTypePropertyList.SelectedIndex != -1)
            {
                propertyName.Visibility = Visibility.Visible;
                propertyName.Focus(); 
                doctypesmeta item = docTypePropertyList.SelectedItem as doctypesmeta;
                if (item != null)
                {
                    propertyName.Text = item.meta_name;
                }
                btnDelProperty.IsEnabled = true;
            }
            else
            {
                propertyName.Visibility = Visibility.Collapsed;
                btnDelProperty.IsEnabled = false;
            }
            btApplyProperty.IsEnabled = false;
            btnAddNewProperty.IsEnabled = true;
        }

        /// <summary>
        /// Moving focus to the type name hides the property editor and leaves only Add enabled.
        /// </summary>
        private void txtName_GotFocus(object sender, RoutedEventArgs e)
        {
            propertyName.Visibility = Visibility.Collapsed;
            btnDelProperty.IsEnabled = false; 
            btApplyProperty.IsEnabled = false; 
            btnAddNewProperty.IsEnabled = true;
        }

        private void btnDelProperty_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            btApplyProperty.IsEnabled = true;
        }

        private void propertyName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Delete is disabled while a name is being typed. It becomes available again when the
            // selection changes.
            btnDelProperty.IsEnabled = false;
            // Unlike the add path, which trims and shows a message, a name of only spaces still
            // enables Apply here.
            btApplyProperty.IsEnabled = !string.IsNullOrEmpty(propertyName.Text);
        }

        /// <summary>
        /// The button only shows this notice. No workflow is created.
        /// </summary>
        private void btnAddNewWorkFlow_Click(object sender, RoutedEventArgs e)
        {
            OnTopInfoWindow.Show("Această funcţionalitate nu este disponibilă\nîn versiunea Lite",
                         MessageBoxButton.OK, null);
        }
        #endregion
    }
}
