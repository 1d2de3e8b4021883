/*
 * Presents one employee as an ID card. The name and customer id come from the held WcfEmployee,
 * and the large image is loaded through EmployeeImageGetter. The small image is the constructor's
 * override when one was given, otherwise the shared application resource. An employee can be set
 * from an object already loaded, which also refreshes the card, or read by id from the database;
 * creating a new item holds a blank employee.
 */
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlGUI.Shared;
using ToolControlSystem.DisplayClasses;

using ToolControlSystem.Wcf;
using GuiShared;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Employees
{
	public class EmployeeIdCardVM : AbstractIdCard, IAbstractIdCard<WcfEmployee>
	{

		WcfEmployee mEmployee;
		BitmapImage mMiniImageOverride;

		public WcfEmployee Employee
		{
			get
			{
				return mEmployee;
			}
			set
			{
				mEmployee = value;
				OnPropertyChanged(nameof(Employee));
			}
		}

		public EmployeeIdCardVM(IDisplayManagerInfo info, BitmapImage miniImageOverride = null)
			: base(info)
		{
			// A null argument leaves the field null, so GetMiniImage falls back to the
			// "Employee_Image" application resource.
			if (miniImageOverride != null)
			{
				mMiniImageOverride = miniImageOverride;
			}
		}
		/// <summary>
		/// Both names are null while no employee is held.
		/// </summary>
		public override string DisplayName => Employee?.DisplayName;
		public override string SubName => Employee?.CustomerId;

		protected override ImageSource GetImage() => new EmployeeImageGetter(Employee, mInfo).ImageSource;

		protected override ImageSource GetMiniImage() => mMiniImageOverride ?? ( ImageSource )Application.Current.FindResource("Employee_Image");

		public void ChangeSelection(WcfEmployee employee)
		{
			Employee = employee;
			Refresh();
		}

		protected override void ChangeSelection(int id)
		{
			using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				dbConnection.Open();
				// The connection is opened and disposed within this call; only the loaded employee
				// object is kept.
				Employee = new EmployeeDb(dbConnection).GetById(id);
			}
		}

		protected override void CreateNew(int homeLocationId)
		{
			Employee = new WcfEmployee();
		}
	}
}
