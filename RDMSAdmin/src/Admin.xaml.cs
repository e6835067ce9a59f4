/*
 * Shows the administration tree and hosts one editor at a time. The tree has three roots, for
 * companies, classification levels and document types, each filled from DbMap. Each root has a
 * context menu that opens the matching editor in new mode on an empty path. Selecting a node
 * rebuilds the chain of nodes from it up to its root, wraps it in a ClickedItemPath and opens the
 * editor for the kind of record that path resolves to. Every editor reports its save through the
 * same three handlers: the start shows a wait window, success closes it and rebuilds the whole
 * tree, and an error only closes it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RDMSAdmin.Controls.Windows;
using RDMSSystemEngine;
using RDMSSystemEngine.Classes;

namespace RDMSAdmin
{
    /// <summary>
    /// Interaction logic for Admin.xaml
    /// </summary>
    public partial class Admin : Window
    {
        public Admin()
        {
            InitializeComponent();
            Utilities.SetLanguageDictionary(this, AdminGlobal.dict);
            LoadTree();
        }

        /// <summary>
        /// Rebuilds the tree from DbMap and clears the editor.
        /// </summary>
        private void LoadTree()
        {
            // The editor is dropped first, so after a save the host does not keep an editor tied
            // to a node that the rebuild is about to replace.
            editorHost.Content = null;
            tree.Items.Clear();

            var companies = AddRoot("Companii", "companiesRootNode", "Companie nouă",
                                    (s, e) => EditCompany(new ClickedItemPath(null), true));
            foreach (var c in DbMap.Company)
                companies.Items.Add(NewNode(c.name, c.id, "company"));

            var levels = AddRoot("Niveluri de clasificare", "classificationLevelsRootNode", "Nivel nou",
                                 (s, e) => EditLevel(new ClickedItemPath(null), true));
            foreach (var l in DbMap.Classificationlevels)
                levels.Items.Add(NewNode(l.name, l.id, "classificationlevel"));

            var docTypes = AddRoot("Tipuri de documente", "docTypesRootNode", "Tip de document nou",
                                   (s, e) => EditDocType(new ClickedItemPath(null), true));
            foreach (var d in DbMap.Documenttypes)
                docTypes.Items.Add(NewNode(d.name, d.id, "documenttype"));
        }

        /// <summary>
        /// Root nodes carry id 0 and a root type string instead of a record type, and only they get
        /// the context menu with the new-item entry.
        /// </summary>
        private TreeViewItem AddRoot(string name, string type, string newItemHeader, RoutedEventHandler newItem)
        {
            var root = NewNode(name, 0, type);
            var menu = new ContextMenu();
            CMenu.AddMenuItem(newItemHeader, ref menu, newItem);
            root.ContextMenu = menu;
            tree.Items.Add(root);
            return root;
        }

        /// <summary>
        /// A node as ClickedItemPath reads it: a DockPanel of three labels, name, id and type.
        /// </summary>
        private static TreeViewItem NewNode(string name, long id, string type)
        {
            // The id and type labels are collapsed, so only the name shows while the node still
            // carries its record key and kind.
            var header = new DockPanel();
            header.Children.Add(new Label { Content = name });
            header.Children.Add(new Label { Content = id, Visibility = Visibility.Collapsed });
            header.Children.Add(new Label { Content = type, Visibility = Visibility.Collapsed });
            return new TreeViewItem { Header = header };
        }

        private void tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var selected = tree.SelectedItem as TreeViewItem;
            // With nothing selected, for example right after the tree is cleared, the handler does
            // nothing.
            if (selected == null)
                return;

            // Pushing from the selected node upward leaves the root on top of the stack, so it
            // comes out first: a company node under the companies root gives root, then company.
            var stack = new Stack<TreeViewItem>();
            for (var item = selected; item != null; item = item.Parent as TreeViewItem)
                stack.Push(item);
            var path = new ClickedItemPath(stack);

            // The kind of the resolved record, not the node's type string, picks the editor; any
            // other result empties the host.
            var clicked = path.GetClickedItem();
            if (clicked is company)
                EditCompany(path, false);
            else if (clicked is classificationlevel)
                EditLevel(path, false);
            else if (clicked is documenttype)
                EditDocType(path, false);
            else
                editorHost.Content = null;
        }

        private void EditCompany(ClickedItemPath path, bool isNew)
        {
            var editor = new CompanyInfoEdit();
            // The handlers are attached before CollectInfo runs, so every save the editor starts
            // from then on is reported back here.
            editor.OnSavingStarted += Editor_OnSavingStarted;
            editor.OnSaved += Editor_OnSaved;
            editor.OnSavingError += Editor_OnSavingError;
            editorHost.Content = editor;
            editor.CollectInfo(path, isNew);
        }

        private void EditLevel(ClickedItemPath path, bool isNew)
        {
            var editor = new LevelInfo();
            editor.OnSavingStarted += Editor_OnSavingStarted;
            editor.OnSaved += Editor_OnSaved;
            editor.OnSavingError += Editor_OnSavingError;
            editorHost.Content = editor;
            editor.CollectInfo(path, isNew);
        }

        private void EditDocType(ClickedItemPath path, bool isNew)
        {
            var editor = new DocTypeInfo();
            editor.OnSavingStarted += Editor_OnSavingStarted;
            editor.OnSaved += Editor_OnSaved;
            editor.OnSavingError += Editor_OnSavingError;
            editorHost.Content = editor;
            editor.CollectInfo(path, isNew, this);
        }

        private void Editor_OnSavingStarted(object sender, EventArgs e)
        {
            // The editors pass the wait message as the sender.
            OnTopInfoWindow.Show((string)sender);
        }

        private void Editor_OnSaved(object sender, EventArgs e)
        {
            // Rebuilding reads DbMap again, so names changed by the save appear; it also empties
            // the editor host.
            OnTopInfoWindow.Close();
            LoadTree();
        }

        private void Editor_OnSavingError(object sender, EventArgs e)
        {
            // On an error the editor is kept in the host with its input; only the wait window goes
            // away.
            OnTopInfoWindow.Close();
        }

        private void mnuAudit_Click(object sender, RoutedEventArgs e)
        {
            // Owned by this window, the audit window stays in front of it and closes with it, and
            // Show leaves the admin window usable.
            new Audit { Owner = this }.Show();
        }
    }
}
