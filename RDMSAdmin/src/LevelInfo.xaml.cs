using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RDMSSystemEngine;
using RDMSSystemEngine.Classes;


namespace RDMSAdmin
{
    /// <summary>
    /// Interaction logic for LevelInfo.xaml
    /// </summary>
    public partial class LevelInfo : UserControl
    {
        public classificationlevel SelectedItem = null;
        private bool _formValidated = false;
        private bool _isNew = false;

        #region events

        public event EventHandler OnSaved;
        public event EventHandler OnSavingStarted;
        public event EventHandler OnSavingError;

        #endregion events

        #region constructor

        public LevelInfo()
        {
            InitializeComponent();
            Utilities.SetLanguageDictionary(this, AdminGlobal.dict);
        }

        #endregion constructor

        #region methods

        /// <summary>
        /// Fills the form for the level on the given path; a null Level means a new one is being
        /// created.
        /// </summary>
        public void CollectInfo(ClickedItemPath path, bool isNewItem = false)
        {
            SelectedItem = path.Level;
            _isNew = isNewItem;

            txtName.Text = SelectedItem == null ? null : SelectedItem.name;

            // load reference level combo content
            var levels = DbMap.Classificationlevels.OrderBy(p => p.lvl_nr);

            if (levels.Any())
            {
                rbBefore.Visibility = Visibility.Visible;
                rbAfter.Visibility = Visibility.Visible;
                cmbReferenceLevel.Visibility = Visibility.Visible;

                // The level being edited cannot serve as its own reference, so it is removed from
                // the choices.
                cmbReferenceLevel.ItemsSource = levels.Where(p => SelectedItem == null || p.id != SelectedItem.id);

                if (SelectedItem != null)
                {
                    // editing a checked in level
                    if (SelectedItem.lvl_nr == levels.FirstOrDefault().lvl_nr)
                    {
                        // this is the first in the hierarchy
                        rbBefore.IsChecked = true;
                        rbAfter.IsChecked = false;

                        // get the next level after this one as reference level - not necessary if this is the only existing one
                        if (levels.Count() > 1)
                            cmbReferenceLevel.SelectedItem = levels.Skip(1).Take(1).FirstOrDefault();

                        else
                        {
                            // if this is the only existing level in the plan then it doesn't make sense to allow choosing before or after
                            // what is before/after a unique reference?
                            rbBefore.Visibility = Visibility.Hidden;
                            rbAfter.Visibility = Visibility.Hidden;
                            cmbReferenceLevel.Visibility = Visibility.Hidden;
                        }
                    }
                    else
                    {
                        // all others in the list
                        rbBefore.IsChecked = false;
                        rbAfter.IsChecked = true;

                        // get the previous level before this one as reference level
                        cmbReferenceLevel.SelectedItem = levels.FirstOrDefault(p => p.lvl_nr == SelectedItem.lvl_nr - 1);
                    }
                }
                else
                {
                    // new level - put it at the end by default
                    rbBefore.IsChecked = false;
                    rbAfter.IsChecked = true;
                    // A new level defaults to after the last one, so it is appended at the end.
                    cmbReferenceLevel.SelectedItem = levels.LastOrDefault();
                }
            }
            else
            {
                // no level exists -- this the first level to be added by user
                rbBefore.Visibility = Visibility.Hidden;
                rbAfter.Visibility = Visibility.Hidden;
                cmbReferenceLevel.Visibility = Visibility.Hidden;
            }
        }

        #endregion methods

        #region buttons events

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Editing changes the loaded entity in place; otherwise a fresh level is built and
            // only added to the list below.
            classificationlevel level = SelectedItem ?? new classificationlevel();

            // perform validation
            ValidateForm(null, null);
            if (!_formValidated)
                return;

            if (OnSavingStarted != null)
                OnSavingStarted("Se salvează nivelul de clasificare " + txtName.Text, EventArgs.Empty);

            level.name = txtName.Text.Trim();

            // set order of list
            var levels = DbMap.Classificationlevels.OrderBy(p => p.lvl_nr).Where(p => SelectedItem == null || p.id != SelectedItem.id).ToList();
            if (cmbReferenceLevel.SelectedItem != null)
            {
                int index = levels.IndexOf(cmbReferenceLevel.SelectedItem as classificationlevel);
                // Inserting at index puts the level before the reference; index + 1 puts it after.
                // Example: levels A,B,C with B as reference and After checked gives A,B,new,C.
                levels.Insert(rbAfter.IsChecked.Value ? index + 1 : index, level);
            }
            else
                levels.Add(level);

            // Renumbering from 1 keeps lvl_nr contiguous after any move, so the previous level of
            // lvl_nr n is always n - 1. The cast to byte wraps past 255 levels.
            for (int i = 0; i < levels.Count(); i++)
                levels[i].lvl_nr = (byte)(i + 1);

            var r = DbMethods.UpdateLevels(levels);

            // A null result signals a database failure, as distinct from false, which raises no
            // event.
            if (r == null)
            {
                if (OnSavingError != null)
                    OnSavingError(null, EventArgs.Empty);

                this.ShowDatabaseErrorMessage();
                return;
            }

            if (r == true && OnSaved != null)
                OnSaved(level, EventArgs.Empty);
        }

        private void ValidateForm(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtName.Text.Trim()))
            {
                txtNameErr.Text = " *";
                _formValidated = false;
            }
            else
            {
                txtNameErr.Text = string.Empty;
                _formValidated = true;

                // check for duplicate
                var list = DbMap.Classificationlevels.Where(p => _isNew || (SelectedItem == null || p.id != SelectedItem.id));
                // The comparison uses the trimmed text, which is also what gets saved.
                bool allowSave = !(list.Select(p => p.name).Contains(txtName.Text.Trim()));
                if (allowSave)
                {
                    txtNameErr.Text = string.Empty;
                    _formValidated = true;
                }
                else
                {
                    txtNameErr.Text = (string)this.Resources["msgDuplicate"];
                    _formValidated = false;
                }
            }

            btnSave.IsEnabled = _formValidated;
        }

        private void ShowDatabaseErrorMessage()
        {
            OnTopInfoWindow.Show((string)this.Resources["admin_DbError"], MessageBoxButton.OK, Window.GetWindow(this), false);
        }

        #endregion buttons events
    }
}
