/*
 * Supplies the header card for a location: its display name, its type as localized text, and a
 * picture looked up by type in the application resources. The location comes from a database
 * lookup by primary key, from an object passed in, or from a new WcfLocation built for a type. Two
 * public static switches map each location type to a large or a small resource name. Types without
 * a picture give a null name and so no image. Any type value the switches do not list throws
 * NotImplementedException.
 */
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Windows;
using System.Windows.Media;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using GuiShared;
using ToolControlGUI.AdminClient;

namespace ToolControlGUI.Locations
{
  public class LocationIdCardVM : AbstractIdCard, ILocationChildEditor, IObjectEditorSubUI
  {
    public LocationIdCardVM(IDisplayManagerInfo info) : base(info)
    {      
    }

    private ToolControlSystem.Wcf.WcfLocation mLocation;
    public ToolControlSystem.Wcf.WcfLocation Location 
    { 
      get => mLocation; 
      // Only Location is announced here; the public ChangeSelection and CreateNew overloads call
      // Refresh after assigning it, but the protected ones do not.
      set { mLocation = value; OnPropertyChanged(nameof(Location)); } 
    }

    public override string DisplayName => mLocation?.DisplayName;
    /// <summary>
    /// The LocationTypes type converter is called with CurrentUICulture, so the text follows the UI
    /// language; with no location the result is an empty string, not null.
    /// </summary>
    public override string SubName => mLocation == null ? string.Empty : TypeDescriptor.GetConverter(typeof(LocationTypes)).ConvertToString(null, System.Globalization.CultureInfo.CurrentUICulture, mLocation?.LocationType);

    protected override ImageSource GetImage()
    {
      if (Location == null) return null;

      string resourceName = GetLargeImageResourceName(Location.LocationType);

      // FindResource throws when a key is missing, so every name returned by
      // GetLargeImageResourceName must exist as an application resource.
      return string.IsNullOrEmpty(resourceName) ? null : (ImageSource)Application.Current.FindResource(resourceName);
    }

    //______________________________________________________________________________________________
    public static string GetLargeImageResourceName(LocationTypes locType)
    {
      // The large and small tables differ only for MachineIntegrated, ExpressCrib and LockerHub;
      // RotaryTambour maps to its _Small picture in both.
      switch (locType)
      {
        case LocationTypes.ToolBox:
          return nameof(Pic_Resources.Toolbox);
        case LocationTypes.Locker:
          return nameof(Pic_Resources.Locker);
        case LocationTypes.MachineIntegrated:
          return nameof(Pic_Resources.Portal_Large);
        case LocationTypes.PackMule:
          return nameof(Pic_Resources.Airplane);
        case LocationTypes.ExpressCrib:
          return nameof(Pic_Resources.ToolCrib_Large);
        case LocationTypes.LockerHub:
          return nameof(Pic_Resources.LockerHub_Large);
        case LocationTypes.RotaryTambour:
          return nameof(Pic_Resources.RotaryTambour_Small);
        case LocationTypes.Dynabox:
          return nameof(Pic_Resources.Toolbox);
        case LocationTypes.Workstation:
        case LocationTypes.RemoteLocation:
        case LocationTypes.OrgLocation:
          // Workstation, RemoteLocation and OrgLocation have no picture, so GetImage returns null
          // for them.
          return null;
        default:
          throw new NotImplementedException(locType.ToString());
      }
    }
    //______________________________________________________________________________________________
    public static string GetSmallImageResourceName(LocationTypes locType)
    {
      switch (locType)
      {
        case LocationTypes.ToolBox:
          return nameof(Pic_Resources.Toolbox);
        case LocationTypes.Locker:
          return nameof(Pic_Resources.Locker);
        case LocationTypes.MachineIntegrated:
          return nameof(Pic_Resources.Portal_Small);
        case LocationTypes.PackMule:
          return nameof(Pic_Resources.Airplane);
        case LocationTypes.ExpressCrib:
          return nameof(Pic_Resources.ToolCrib_Small);
        case LocationTypes.LockerHub:
          return nameof(Pic_Resources.LockerHub_Small);
        case LocationTypes.Dynabox:
          return nameof(Pic_Resources.Toolbox);
        case LocationTypes.RotaryTambour:
          return nameof(Pic_Resources.RotaryTambour_Small);
        case LocationTypes.Workstation:
        case LocationTypes.RemoteLocation:
        case LocationTypes.OrgLocation:
          return null;
        default:
          throw new NotImplementedException(locType.ToString());
      }
    }
    //______________________________________________________________________________________________
    protected override ImageSource GetMiniImage()
    {
      // The mini image reuses the large image rather than GetSmallImageResourceName.
      return GetImage();
    }

    protected override void ChangeSelection(int id)
    {
      using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
      {
        conn.Open();
        // WcfLocationGetter gets the open connection and two nulls, and the connection is disposed
        // once the location has been read.
        Location = new WcfLocationGetter(conn, null, null).GetByPrimaryKey(id);
      }
    }

    public void ChangeSelection(ToolControlSystem.Wcf.WcfLocation location)
    {
      Location = location;
      Refresh();
    }

    protected override void CreateNew(int homeLocationId)
    {
      // The protected overload always starts a Workstation, a type with no picture, whatever home
      // location id is given.
      Location = new ToolControlSystem.Wcf.WcfLocation(LocationTypes.Workstation);
    }

    public void CreateNew(LocationTypes type, int homeLocationId, bool[] permissions)
    {
      // This overload keeps the requested type, so the card shows that type's name and picture.
      Location = new ToolControlSystem.Wcf.WcfLocation(type);
      Refresh();
    }
  }
}
