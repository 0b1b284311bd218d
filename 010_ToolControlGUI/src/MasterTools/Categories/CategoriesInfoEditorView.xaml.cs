/*
 * Holds the editable name of one category and reports the first user edit through Changed.
 * ChangeSelection reads the category from the database, and CreateNew starts from an empty name.
 * Both go through UpdateDisplay, which sets the name without marking the editor changed and
 * decides whether editing is allowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Common;
using GuiShared;
using Database;
using Database.Update;
using Database.Getters;

using ToolControlGUI.AdminClient;

using ToolControlSystem;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.MasterTools.Categories
{
	/// <summary>
	/// Interaction logic for CategoriesInfoEditorView.xaml
	/// </summary>
	public partial class CategoriesInfoEditorView : UserControl
	{
		public CategoriesInfoEditorView()
		{
			InitializeComponent();
		}
	}
	public class CategoriesInfoEditorVM : NotifyPropertyChangedBase, IObjectEditorSubUI
	{
		#region Vars

		private readonly IDisplayManagerInfo mInfo;
		private readonly Permissions mEditPermission;

		#endregion

		#region Constructors

		public CategoriesInfoEditorVM(IDisplayManagerInfo info, Permissions editPermission)
		{
			mEditPermission = editPermission;
			mInfo = info;
		}
		public void Dispose()
		{ }

		#endregion

		#region Methods

		protected void SetIsChanged()
		{
			// mIsChanged is cleared by UpdateDisplay, so Changed fires at most once per displayed category.
			if (!mIsChanged)
			{
				mIsChanged = true;
				Changed?.Invoke();
			}
		}

		#endregion

		#region Properties

		private bool mIsChanged;

		private bool mCanEditInfo;

		public bool CanEditInfo
		{
			get
			{
				return mCanEditInfo;
			}
			set
			{
				if (mCanEditInfo != value)
				{
					mCanEditInfo = value;
					OnPropertyChanged("CanEditInfo");
				}
			}
		}

		private string mName;

		public string Name
		{
			get
			{
				return mName;
			}
			set
			{
				if (mName != value)
				{
					mName = value;
					OnPropertyChanged("Name");
					SetIsChanged();
				}
			}
		}

		#endregion

		#region Display

		/// <summary>
		/// Writes the backing field instead of using the Name setter, so loading a value does not
		/// raise Changed, and resets mIsChanged so that the next user edit does.
		/// </summary>
		private void UpdateDisplay(string name, bool canEditInfo)
		{
			mName = name;
			mIsChanged = false;
			OnPropertyChanged("Name");

			CanEditInfo = canEditInfo;
		}

		#endregion

		#region IObjectEditorSubUI

		public event Action Changed;
		public event Action ConflictingUpdate;

		/// <summary>
		/// A new category starts with an empty name, is always editable and needs no database read.
		/// </summary>
		public void CreateNew(int homeLocationId, bool[] permissions)
		{
			UpdateDisplay(String.Empty, true);
		}

		public void ChangeSelection(int id, bool[] permissions)
		{
			WcfCategory category;
			using (var dbCon = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				dbCon.Open();
				
				var getter = new WcfCategoryGetter(dbCon);
				category = getter.GetByPrimaryKey(id);
			}

			// An unknown id shows an empty name. A null permissions array allows editing;
			// otherwise the entry at the enum value of mEditPermission decides.
			UpdateDisplay(category?.Name ?? String.Empty, permissions?[(int)mEditPermission] ?? true);
		}

		#endregion
	}
}
