/*
 * Keeps the editable list of maintenance entries for one master tool and reports when that list
 * differs from the database. ChangeSelection or CreateNew sets the tool id and reloads the entries
 * from the database. Adding through a type picker overlay, deleting, or editing an entry marks the
 * list changed and raises Changed. GetUpdate then hands back the whole list, or null if nothing
 * changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Input;
using Common;
using GuiShared;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlGUI.AdminClient;
using ToolControlGUI.MasterTools.MaintenanceTypes;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using System.Windows.Data;
using ToolControlSystem.Interfaces;
using GuiShared.ViewModels;

namespace ToolControlGUI.MasterTools.MasterMaintenances
{
	public class MasterToolMaintenanceEditorVM : NotifyPropertyChangedBase, IObjectEditorSubUI
	{
		public event Action Changed;
		public event Action ConflictingUpdate;
		readonly IDisplayManagerInfo mInfo;
		bool mIsChanged;
		/// <summary>
		/// Gates both the add and delete commands.
		/// </summary>
		bool mCanEdit;
		public bool CanEdit
		{
			get => mCanEdit;
			set
			{
				if (value != mCanEdit)
				{
					mCanEdit = value;
					OnPropertyChanged("CanEdit");
				}
			}
		}

		/// <summary>
		/// Stays -2 until ChangeSelection or CreateNew sets it; CreateNew uses -1.
		/// </summary>
		int mSelectedId = -2;

		public MasterToolMaintenanceEditorVM(IDisplayManagerInfo info)
		{
			mInfo = info;

			// The collection and its CollectionViewSource are dispatcher-bound WPF objects, so
			// they are built on the UI thread.
			ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
			{
				Items = new ObservableCollectionRange<WcfMasterMaintenance>();

				mMaintenanceCollection = new CollectionViewSource();
				mMaintenanceCollection.Source = Items;

				MaintenanceCollectionView = mMaintenanceCollection.View;
			});

			AddMaintCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MASTER_MAINTENANCE_ADD, HandlerType.Async_UI)
			{
				CanExecuteDelegate = (object x)=> AddMaintCommandCanExecute(),
				ExecuteDelegate = (object x)=> AddMaintCommandExecute()
			};
			DeleteMaintCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.MASTER_MAINTENANCE_DELETE, HandlerType.Async_UI)
			{
				CanExecuteDelegate = (object x)=> DeleteMaintCommandCanExecute(),
				ExecuteDelegate = (object x)=> DeleteMaintCommandExecute((WcfMasterMaintenance)x)
			};
		}

		public void Dispose()
		{
		}

		/// <summary>
		/// Returns the full current list rather than a diff, so deletions show up as missing
		/// entries; null means nothing changed.
		/// </summary>
		public WcfMasterMaintenance[] GetUpdate()
		{
			if (mIsChanged)
			{
				return Items.ToArray();
			}

			return null;
		}

		public ObservableCollectionRange<WcfMasterMaintenance> Items { get; private set; }
		public ICollectionView MaintenanceCollectionView { get; private set; }
		CollectionViewSource mMaintenanceCollection;

		public ICommand AddMaintCommand { get; }
		public ICommand DeleteMaintCommand { get; }

		public void ChangeSelection(int id, bool[] permissions)
		{
			mSelectedId = id;
			mIsChanged = false;
			// With no permission array, editing is turned off.
			CanEdit = permissions == null ? false : permissions[(int)Permissions.EDIT_MASTER_TOOL_OSU];
			RefreshDisplay();
		}

		public void CreateNew(int locationId, bool[] permissions)
		{
			mSelectedId = -1;
			// A new tool starts as changed, so even an empty list is returned as an empty array
			// rather than null.
			mIsChanged = true;
			CanEdit = true;
			RefreshDisplay();
		}

		void RefreshDisplay()
		{
			List<WcfMasterMaintenance> data;
			// A fresh connection is opened for each refresh and disposed before the UI collection
			// is replaced.
			using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				dbConnection.Open();

				data = new MasterMaintenanceDb(dbConnection).GetListForMasterToolId(mSelectedId);
				// Each loaded entry calls back here when edited, so changes inside entries mark
				// the list dirty.
				data.ForEach(mm => mm.ChangedCallback = OnMasterMaintenanceChanged);
			}

			Items.ClearAndAddRange(data);
		}

		bool AddMaintCommandCanExecute()
		{
			return CanEdit;
		}

		void AddMaintCommandExecute()
		{
			new ScreenManagerOverlayVM(GUIStrings.NewItemTypeSelectPrompt,
				new MaintenanceTypesManager(mInfo), null, OnMaintTypePicked, mInfo).Launch();
		}

		void OnMaintTypePicked(IScreenObject selection)
		{
			if (selection != null)
			{
				Log.Write("User input : " + selection.DisplayName);
				// A new entry takes Id -1 and the currently selected tool id, which is itself -1
				// for a tool created with CreateNew.
				var newMaintenance = new WcfMasterMaintenance()
				{
					Id = -1,
					MaintenanceTypeId = selection.Id,
					CustomText = new WcfCustomText(selection.DisplayName),
					MasterToolId = mSelectedId,
					ChangedCallback = OnMasterMaintenanceChanged
				};
				Items.Add(newMaintenance);
				mIsChanged = true;
				Changed?.Invoke();
			}
			else
			{
				// A null selection only logs, and the list and change flag stay as they were.
				Log.Write("Selection was null");
			}
		}

		bool DeleteMaintCommandCanExecute()
		{
			return (CanEdit);
		}

		public void DeleteMaintCommandExecute(WcfMasterMaintenance masterMaint)
		{
			Items.Remove(masterMaint);
			mIsChanged = true;
			Changed?.Invoke();
		}

		public void OnMasterMaintenanceChanged()
		{
			// Changed fires only on the first edit after a load, so later edits to entries do not
			// raise it again.
			if (!mIsChanged)
			{
				mIsChanged = true;
				Changed?.Invoke();
			}
		}
	}
}
