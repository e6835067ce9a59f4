/*
 * A window for searching audit events by date range, company, branch, user and mode, which shows
 * the results in a grid and can export them as a semicolon-separated CSV file. On load it sets
 * default filters, then fills the document types and the companies. The lists cascade: choosing a
 * company refills the branches, and choosing a branch or toggling an "all" box refills the users.
 * Each "all" box hides its list, and a checked company, branch or user box sends no id for that
 * level. searchResult holds the rows of the most recent search, and the export writes only those
 * rows.
 */
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System;
using System.Text;
using RDMSSystemEngine;
using RDMSSystemEngine.Classes;
using System.IO;
using Microsoft.Win32;
using System.Data.Common;

namespace RDMSAdmin.Controls.Windows
{
	/// <summary>
	/// Interaction logic for Audit.xaml
	/// </summary>
	public partial class Audit : Window
	{
		/// <summary>
		/// Rows of the last Apply click, shared by SearchAuditEvents and btnExport_Click; it starts
		/// empty, so nothing can be exported before a search.
		/// </summary>
		private List<RDMSSystemEngine.Classes.AuditResult> searchResult = new List<AuditResult>();
		public Audit()
		{
			this.InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Administrator mode is the default; only the client radio button's state is passed to
			// the search and used in the export file name.
			this.rbFilterModeAdmin.IsChecked = true;
			DateTime todayDate = DateTime.Now;
			// The default range is the 30 days ending now, with the end date set to today.
			this.fromDate.SelectedDate = todayDate.Subtract(new TimeSpan(30, 0, 0, 0));
			this.toDate.SelectedDate = todayDate;
			this.populateDocTypes();
			// Companies come last because selecting the first company raises
			// companiesList_SelectionChanged, which fills the branches and, through them, the
			// users.
			this.populateCompanies();
		}

		private void populateCompanies()
		{
			this.companiesList.ItemsSource = CurrentUser.AssignedCompanies;
			// With no assigned companies, the all-companies box is forced on and locked, and
			// nothing is selected.
			if(this.companiesList.Items.Count >= 1)
			{
				this.allCompanies.IsChecked = false;
				this.allCompanies.IsEnabled = true;
				this.companiesList.SelectedItem = CurrentUser.AssignedCompanies.First();
			}
			else
			{
				this.allCompanies.IsChecked = true;
				this.allCompanies.IsEnabled = false;
				this.companiesList.SelectedIndex = -1;
			}
		}

		private void companiesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.populateBranches();
		}

		private void populateBranches()
		{
			// The query materialises only the branches of the company currently selected in
			// companiesList.
			this.branchesList.ItemsSource = Global.RdmsContext.companybranches.Where(p => p.company_id == ((company)(this.companiesList.SelectedItem)).id).ToList();
			if(this.branchesList.Items.Count >= 1)
			{
				this.allBranches.IsChecked = false;
				this.allBranches.IsEnabled = true;
				// Selecting the first branch raises branchesList_SelectionChanged, which rebuilds
				// the user list.
				this.branchesList.SelectedIndex = 0;
			}
			else
			{
				this.allBranches.IsChecked = true;
				this.allBranches.IsEnabled = false;
				this.branchesList.SelectedIndex = -1;
				// No branch selection follows to rebuild the users, so they are rebuilt here.
				this.populateUsers();
			}
		}

		private void branchesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.populateUsers();
		}

		private void populateDocTypes()
		{
			this.docTypesList.ItemsSource = Global.RdmsContext.documenttypes.ToList();
			if(this.docTypesList.Items.Count >= 1)
			{
				this.allDocTypes.IsChecked = false;
				this.allDocTypes.IsEnabled = true;
				this.docTypesList.SelectedIndex = 0;
			}
			else
			{
				this.allDocTypes.IsChecked = true;
				this.allDocTypes.IsEnabled = false;
				this.docTypesList.SelectedIndex = -1;
			}
		}

		private void populateUsers()
		{
			// Runs before any branch exists while branches are still being filled; the later
			// branch selection calls it again. With all branches checked no branch is needed.
			if(this.branchesList.SelectedItem == null && !this.allBranches.IsChecked.Value)
			{
				return;
			}
			List<user> availableUsers = new List<user>();
			List<long> availableCopaniesIds = new List<long>();
			List<long> availableBranchesIds = new List<long>();
			// There are three cases. With all companies, every listed company id is used and no
			// branch id. With one company and all its branches, each of its branch ids is used.
			// With one branch, only that branch id is used.
			if(this.allCompanies.IsChecked.Value)
			{
				foreach(company company in this.companiesList.ItemsSource)
				{
					availableCopaniesIds.Add(company.id);
				}
			}
			else
			{
				availableCopaniesIds.Add(((company)(this.companiesList.SelectedItem)).id);
				if(this.allBranches.IsChecked.Value)
				{
					// availableCopaniesIds holds exactly one id here, so FirstOrDefault is the
					// selected company.
					foreach(companybranch branch in RDMSSystemEngine.Global.RdmsContext.companybranches.Where(p => p.company_id == availableCopaniesIds.FirstOrDefault()))
					{
						availableBranchesIds.Add(branch.id);
					}
				}
				else
				{
					availableBranchesIds.Add(((companybranch)(this.branchesList.SelectedItem)).id);
				}
			}

			// An empty branch-id list means users are matched by company alone, for example when
			// all companies are chosen.
			if(availableBranchesIds.Any())
			{
				availableUsers = RDMSSystemEngine.Global.RdmsContext.users.Where(p => availableCopaniesIds.Contains(p.company_id) && availableBranchesIds.Contains(p.branch_id)).ToList();
			}
			else
			{
				availableUsers = RDMSSystemEngine.Global.RdmsContext.users.Where(p => availableCopaniesIds.Contains(p.company_id)).ToList();
			}

			this.userList.ItemsSource = availableUsers;
			// The first user is preselected; an empty result forces the all-users box on and locks
			// it.
			if(this.userList.Items.Count >= 1)
			{
				this.userList.SelectedIndex = 0;
				this.allUsers.IsChecked = false;
				this.allUsers.IsEnabled = true;
			}
			else
			{
				this.userList.SelectedIndex = -1;
				this.allUsers.IsChecked = true;
				this.allUsers.IsEnabled = false;
			}
		}

		private void rbFilterMode_Checked(object sender, RoutedEventArgs e)
		{
			if(this.rbFilterModeAdmin.IsChecked.Value)
			{
			}
			else if(this.rbFilterModeClient.IsChecked.Value)
			{
			}
		}

		private void allCompanies_Checked(object sender, RoutedEventArgs e)
		{
			// Hidden, unlike Collapsed, keeps the list's layout space, so the window does not
			// reflow.
			this.companiesList.Visibility = this.allCompanies.IsChecked.Value ? Visibility.Hidden : Visibility.Visible;
			if(this.allCompanies.IsChecked.Value)
			{
				// Choosing all companies implies all branches, so the branch box is locked on.
				this.allBranches.IsChecked = true;
				this.allBranches.IsEnabled = false;
			}
			else
			{
				// As in populateBranches: a company without branches keeps the box locked on.
				this.allBranches.IsChecked = this.branchesList.Items.Count == 0;
				this.allBranches.IsEnabled = this.branchesList.Items.Count >= 1;
			}
			// The users follow the companies chosen, also when the branch box kept its state.
			this.populateUsers();
		}

		private void allBranches_Checked(object sender, RoutedEventArgs e)
		{
			this.branchesList.Visibility = this.allBranches.IsChecked.Value ? Visibility.Hidden : Visibility.Visible;
			this.populateUsers();
		}

		private void allDocTypes_Checked(object sender, RoutedEventArgs e)
		{
			this.docTypesList.Visibility = this.allDocTypes.IsChecked.Value ? Visibility.Hidden : Visibility.Visible;
		}

		private void allUsers_Checked(object sender, RoutedEventArgs e)
		{
			this.userList.Visibility = this.allUsers.IsChecked.Value ? Visibility.Hidden : Visibility.Visible;
		}

		private void btnApplyFilters_Click(object sender, RoutedEventArgs e)
		{
			this.SearchAuditEvents();
		}

		private void SearchAuditEvents()
		{
			// A null id means no filter at that level; the document type choice is not passed to
			// the search.
			DateTime fromTime = this.fromDate.SelectedDate.Value;
			DateTime toTime = this.toDate.SelectedDate.Value;
			long? companyId = this.allCompanies.IsChecked.Value == false ? (long?)((company)(this.companiesList.SelectedItem)).id : (long?)null;
			long? branchId = this.allBranches.IsChecked.Value == false ? (long?)((companybranch)(this.branchesList.SelectedItem)).id : (long?)null;
			long? userId = this.allUsers.IsChecked.Value == false ? (long?)((user)(this.userList.SelectedItem)).id : (long?)null;

			// The last argument picks client-mode events when the client radio button is checked,
			// and administrator-mode events otherwise.
			this.searchResult = AuditManager.GetAuditEvents(fromTime, toTime, companyId, branchId, userId, this.rbFilterModeClient.IsChecked.Value);
			resultGrid.ItemsSource = searchResult;

			// An empty result shows a notice and leaves the export button disabled.
			if(!searchResult.Any())
			{
				OnTopInfoWindow.Show("Căutarea nu a returnat nici un rezultat.\nÎncercaţi din nou revizuind filtrele.", MessageBoxButton.OK, this);
			}
			this.btnExport.IsEnabled = searchResult.Any();
		}

		private void btnExport_Click(object sender, RoutedEventArgs e)
		{
			var now = DateTime.Now;
			// The default name carries the mode, then the day, month and year joined by
			// underscores without zero padding.
			string defaultName = String.Format("Raport audit {0} {1}_{2}_{3}.csv", this.rbFilterModeClient.IsChecked.Value ? "RalleLia Client" : "RalleLia Administrator", now.Day, now.Month, now.Year);
			SaveFileDialog dlg = new SaveFileDialog
			{
				Filter = "csv  file|*.csv",
				Title = "Export raport audit",
				FileName = defaultName
			};

			if(dlg.ShowDialog().Value)
			{
				if(dlg.FileName != "")
				{
					// Only a Yes answer writes the seven-column detailed report; any other answer
					// writes the five-column summary.
					if(OnTopInfoWindow.Show("Doriţi export detaliat?", MessageBoxButton.YesNo, this) == MessageBoxResult.Yes)
					{
						// The file is overwritten, not appended to, and written as UTF-8 with one
						// header line followed by one line per result row.
						using(StreamWriter sw = new StreamWriter(dlg.FileName, false, Encoding.UTF8))
						{
							string headerLine = string.Format("{0};{1};{2};{3};{4};{5};{6}",
																"Nume companie",
																"Nume filială",
																"Utilizator",
																"Tip Operaţie",
																"Efectuat pe",
																"În legătură cu",
																"Data");
							sw.WriteLine(headerLine);
							foreach(var audit in searchResult)
							{
								// The "Efectuat pe" column joins OperationOn and
								// OperationOnProperty with a space, and dates use day.month.year
								// with 24-hour time.
								string line = string.Format("{0};{1};{2};{3};{4};{5};{6}",
																audit.CompanyName,
																audit.BranchName,
																audit.UserName,
																audit.OperationType,
																audit.OperationOn + " " + audit.OperationOnProperty,
																audit.OperationDetail,
																audit.Date.ToString("dd.MM.yyyy HH:mm"));

								sw.WriteLine(line);
							}
						}
					}
					else
					{
						using(StreamWriter sw = new StreamWriter(dlg.FileName, false, Encoding.UTF8))
						{
							string headerLine = string.Format("{0};{1};{2};{3};{4}",
																	"Nume companie",
																	"Nume filială",
																	"Utilizator",
																	"Operaţie",
																	"Data");
							sw.WriteLine(headerLine);
							foreach(var audit in searchResult)
							{
								// The summary places the single OperationFullDescription where the
								// detailed report has three operation columns.
								string line = string.Format("{0};{1};{2};{3};{4}",
																audit.CompanyName,
																audit.BranchName,
																audit.UserName,
																audit.OperationFullDescription,
																audit.Date.ToString("dd.MM.yyyy HH:mm"));

								sw.WriteLine(line);
							}
						}
					}
				}
			}
		}
	}
}
