/*
 * Turns a list of hot-link options for the selected items into the view-model entries of a context
 * menu, keeping only the options the current employee may use. A first database pass fills in each
 * option's missing home location and checks the employee's combined permissions once per home
 * location, collecting the options that pass. A second pass groups the passing options by menu
 * group type and builds one or more entries per group, opening a new connection for each group
 * that needs lookups. The Jump To and Forensics submenus are inserted at the front and the other
 * groups are appended, so their final order depends on insertion order. When nothing is produced,
 * a single "no options" entry is returned, so the result is never empty.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using GuiShared;
using ToolControl.Database;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlGUI.Printer;
using ToolControlGUI.Tools;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Shared
{
	/// <summary>
	/// Stateless helper: all work happens in Convert, which reads from the database and the service
	/// through the passed display manager info.
	/// </summary>
	public static class HotLinkOptionToMenuItemConverter
	{
		/// <summary>
		/// Mutates the HomeLocationId of options that arrive with -1, so callers see the resolved
		/// values afterwards; selectedItemsCount only decides whether a count header is shown.
		/// </summary>
		public static List<HotLinkMenuItemVM> Convert(List<HotLinkOption> options, int selectedItemsCount, IDisplayManagerInfo info)
		{
			List<HotLinkMenuItemVM> results = new List<HotLinkMenuItemVM>();
			// When the GUI type has no hot-link support everything is skipped and the method falls
			// through to the "no options" placeholder.
			if (info.GuiType.SupportsHotLinks())
			{
				// Holds only options that passed the permission pass; the building pass below
				// reads from this list, never from options.
				List<HotLinkOption> combinedOptions = new List<HotLinkOption>();
				// Loaded once here and reused after this connection closes, for status labels and
				// for the tool display getters.
				List<WcfStatusType> statusTypes = null;
				// This connection serves the home-location fill-in and the permission pass; it is
				// disposed before any menu entries are built.
				using (DbConnection connection = DalFactory.GetDbConnection(info.DbConnectionString))
				{
					connection.Open();
					statusTypes = new WcfStatusTypeGetter(connection).GetAll();
					ProfileDb profileDb = new ProfileDb(connection);

					// The filter is evaluated into a list before the loop writes HomeLocationId,
					// and the grouping below then sees the updated values.
					foreach (HotLinkOption needsHomeLocationOption in options.Where(o => o.HomeLocationId == -1).ToList())
					{
						switch (needsHomeLocationOption.ObjectType)
						{
							case HotLinkObjectTypes.Employee:
								// A missing record leaves -1, which makes the permission pass drop
								// the option.
								needsHomeLocationOption.HomeLocationId = (new WcfEmployeeGetter(connection).GetByPrimaryKey(needsHomeLocationOption.Id)?.HomeLocationId ?? -1);
								break;
							case HotLinkObjectTypes.Group:
								needsHomeLocationOption.HomeLocationId = (new WcfGroupGetter(connection).GetByPrimaryKey(needsHomeLocationOption.Id)?.HomeLocationId ?? -1);
								break;
							case HotLinkObjectTypes.Location:
								// A location is its own home location.
								needsHomeLocationOption.HomeLocationId = needsHomeLocationOption.Id;
								break;
							case HotLinkObjectTypes.IssuedTool:
								needsHomeLocationOption.HomeLocationId = (new WcfToolGetter(connection).GetByPrimaryKey(needsHomeLocationOption.Id)?.HomeLocationID ?? -1);
								break;
							case HotLinkObjectTypes.PersonalTool:
								{
									WcfPersonalTool personalTool = null;
									try
									{
										// The lookup runs inside the service wrapper; any
										// exception that reaches the catch is only logged, leaving
										// personalTool null.
										info.ServiceWrapper.TryServiceOp_Exception<Exception>(ConditionLocations.PersonalToolHotLinkOperation, () =>
										{
											personalTool = info.ServiceInterface.GetPersonalTool(needsHomeLocationOption.Id);
										});
									}
									catch (Exception ex)
									{
										Log.Write(Log.Type.Normal, $"Error pulling personal tool from service ... assume insufficient permission to exclude from list: {ex}");
									}

									// With no personal tool, ownerId is -1; unless an employee
									// record is found for that id, the option keeps -1 and is
									// dropped by the permission pass.
									int ownerId = personalTool?.OwnerId ?? -1;
									needsHomeLocationOption.HomeLocationId = (new WcfEmployeeGetter(connection).GetByPrimaryKey(ownerId)?.HomeLocationId ?? -1);
								};
								break;
							case HotLinkObjectTypes.Forensics:
								needsHomeLocationOption.HomeLocationId = ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID; // There's no permission associated with these, global location will suffice
								break;
							default:
								// nothing to be done
								break;
						}
					}

					// Grouping by home location means one permission fetch per location; for
					// example three options at location 5 and two at location 7 cost two lookups.
					foreach (IGrouping<int, HotLinkOption> optionGroup in options.GroupBy(o => o.HomeLocationId))
					{
						// Options whose home location stayed -1 are never added to
						// combinedOptions.
						if (optionGroup.Key != -1)
						{
							// The returned flags are indexed by the integer value of a Permissions
							// member.
							bool[] permissions = profileDb.GetEmployeeCombinedPermissions(info.CurrentEmployee.Id, optionGroup.Key);
							foreach (HotLinkOption option in optionGroup)
							{
								switch (option.GroupMenuType)
								{
									case HotLinkMenuGroupTypes.UpdateStatusType:
										// Status type ids map onto consecutive permission slots
										// starting at StatusAdd: SubId 1 checks StatusAdd itself,
										// SubId 3 checks StatusAdd + 2.
										if (permissions[(int)Permissions.StatusAdd + option.SubId - 1])
										{
											combinedOptions.Add(option);
										}
										break;
									// These three menu groups share one gate, the tool edit
									// permission at the option's home location.
									case HotLinkMenuGroupTypes.DeliverTool:
									case HotLinkMenuGroupTypes.MapToDevice:
									case HotLinkMenuGroupTypes.MarkToolAsUsed:
										if (permissions[(int)Permissions.ToolEdit])
										{
											combinedOptions.Add(option);
										}
										break;
									case HotLinkMenuGroupTypes.ChangeToolInventory:
										// No permission check, but the option still needed a
										// resolved home location to get here.
										combinedOptions.Add(option);
										break;
									case HotLinkMenuGroupTypes.ChangeHomeLocation:
										if (permissions[(int)Permissions.ToolUpdateHomeLocation])
										{
											combinedOptions.Add(option);
										}
										break;
									case HotLinkMenuGroupTypes.SelectionAction:
										// Also kept without a permission check; whether it shows
										// depends on printer support later.
										combinedOptions.Add(option);
										break;
									case HotLinkMenuGroupTypes.JumpTo:
										{
											// Object types with no case below keep Unknown and are
											// judged by the flag at that index unless bypass is
											// set.
											Permissions permToCheck = Permissions.Unknown;
											bool bypass = false;
											switch (option.ObjectType)
											{
												case HotLinkObjectTypes.Employee:
													permToCheck = Permissions.EmployeeView;
													break;
												case HotLinkObjectTypes.Group:
													permToCheck = Permissions.GroupView;
													break;
												case HotLinkObjectTypes.Location:
													permToCheck = Permissions.LocationView;
													break;
												case HotLinkObjectTypes.IssuedTool:
													permToCheck = Permissions.ToolView;
													break;
												case HotLinkObjectTypes.PersonalTool:
													permToCheck = Permissions.ToolView;
													break;
												case HotLinkObjectTypes.Forensics:
													bypass = true;
													break;
												case HotLinkObjectTypes.MassEditHistoryLocation:
													// For mass edit history the home location permission
													// is tried first; failing that, HomeLocationId2 and
													// then SubId are each checked as location ids in the
													// location tree.
													if (permissions[(int)Permissions.MassEditView])
													{
														bypass = true;
													}
													else
													{
														// Enterprise permission, so do a back-check
														bypass = (new LocationTreeDb(connection)).PermissionCheck(info.CurrentEmployee.Id, option.HomeLocationId2, Permissions.MassEditView);
														if (!bypass)
														{
															bypass = (new LocationTreeDb(connection)).PermissionCheck(info.CurrentEmployee.Id, option.SubId, Permissions.MassEditView);
														}
													}
													break;
												case HotLinkObjectTypes.MasterTool:
													bypass = true;
													break;
											}

											// Bypass skips the flag lookup, so Forensics and
											// MasterTool options are always kept in this group.
											if (bypass || permissions[(int)permToCheck])
											{
												combinedOptions.Add(option);
											}
											break;
										}
									default:
										// nothing to be done
										break;
								}
							}
						}
					}
				}

				// Everything below here should always display, regardless of permission, and loaded with valid options within this processing block

				// If multiple items are selected, show the item count on screen
				if (selectedItemsCount > 1)
				{
					// Added before any group is processed; the Jump To and Forensics headers are
					// later inserted at index 0, so this line ends up below them.
					results.Add(new HotLinkMenuItemVM($"({selectedItemsCount} {GUIStrings.SelectedItems})", new List<HotLinkMenuItemVM>(0)));
				}

				// Then loop through all option groups in order, add to the returned collection, and sort to the top
				foreach (IGrouping<HotLinkMenuGroupTypes, HotLinkOption> typeGroup in combinedOptions.GroupBy(o => o.GroupMenuType))
				{
					switch (typeGroup.Key)
					{
						// Case is sorted to the front of the list
						case HotLinkMenuGroupTypes.JumpTo:
							// Direct jump targets are collected here; event-log views of the same
							// objects go into forensicsList as a parallel submenu.
							List<HotLinkMenuItemVM> jumpToList = new List<HotLinkMenuItemVM>();
							List<HotLinkMenuItemVM> forensicsList = new List<HotLinkMenuItemVM>();
							// A fresh connection is needed because the first one was disposed at
							// the end of the permission pass.
							using (DbConnection connection = DalFactory.GetDbConnection(info.DbConnectionString))
							{
								connection.Open();
								foreach (HotLinkOption jumpTarget in typeGroup)
								{
									switch (jumpTarget.ObjectType)
									{
										case HotLinkObjectTypes.Employee:
											WcfEmployee emp = new WcfEmployeeGetter(connection).GetByPrimaryKey(jumpTarget.Id);
											if (emp != null)
											{
												// Employees, groups and locations each give a jump
												// item and a forensics item with the matching event
												// log data type; a missing record gives neither.
												jumpToList.Add(new HotLinkMenuItemVM(emp.DisplayName, HotLinkTargetTypes.Employee, jumpTarget.Id, true, EventLogDataTypes.None, -1, LocationTypes.Unknown, -1));
												forensicsList.Add(new HotLinkMenuItemVM(emp.DisplayName, HotLinkTargetTypes.EventLog, jumpTarget.Id, true, EventLogDataTypes.Employees, -1, LocationTypes.Unknown, -1));
											}
											break;
										case HotLinkObjectTypes.MassEditHistoryLocation:
											// No display name is passed here; SubId is forwarded
											// as an extra argument for the mass edit events
											// target.
											jumpToList.Add(new HotLinkMenuItemVM(null, HotLinkTargetTypes.MassEditEvents, jumpTarget.Id, true, EventLogDataTypes.None, jumpTarget.SubId, LocationTypes.Unknown, -1));
											break;
										case HotLinkObjectTypes.Group:
											WcfGroup group = new WcfGroupGetter(connection).GetByPrimaryKey(jumpTarget.Id);
											if (group != null)
											{
												jumpToList.Add(new HotLinkMenuItemVM(group.DisplayName, HotLinkTargetTypes.Group, jumpTarget.Id, true, EventLogDataTypes.None, -1, LocationTypes.Unknown, -1));
												forensicsList.Add(new HotLinkMenuItemVM(group.DisplayName, HotLinkTargetTypes.EventLog, jumpTarget.Id, true, EventLogDataTypes.Groups, -1, LocationTypes.Unknown, -1));
											}
											break;
										case HotLinkObjectTypes.Location:
											WcfLocation loc = new WcfLocationGetter(connection).GetByPrimaryKey(jumpTarget.Id);
											if (loc != null)
											{
												jumpToList.Add(new HotLinkMenuItemVM(loc.DisplayName, HotLinkTargetTypes.Location, jumpTarget.Id, true, EventLogDataTypes.None, -1, LocationTypes.Unknown, -1));
												forensicsList.Add(new HotLinkMenuItemVM(loc.DisplayName, HotLinkTargetTypes.EventLog, jumpTarget.Id, true, EventLogDataTypes.InventoryLocations, -1, LocationTypes.Unknown, -1));
												// Only device locations get the extra tool entries,
												// and only when a device row maps the location to a
												// tool.
												if (loc.LocationType.IsDevice())
												{
													WcfDevice dev = new WcfDeviceGetter(connection).GetByInventoryLocationId(jumpTarget.Id);
													int? toolId = dev?.ToolId;
													if (toolId.HasValue)
													{
														// Jump straight to an issued tool, doesn't matter if tool is in a pocket or not
														// Devices are mapped to issued tools in this framework
														jumpToList.Add(new HotLinkMenuItemVM(loc.DisplayName, HotLinkTargetTypes.IssuedTool, toolId.Value, true, EventLogDataTypes.None, -1, LocationTypes.Unknown, -1));
														// The device's master tool is resolved from the
														// mapped tool id so a second jump entry can open it
														// by part number.
														WcfMasterTool deviceMasterTool = new WcfMasterToolGetter(connection, info.UserDefinedFieldCache).GetByToolId(toolId.Value);
														jumpToList.Add(new HotLinkMenuItemVM(deviceMasterTool.PartNumber, HotLinkTargetTypes.MasterTool, deviceMasterTool.Id, true, EventLogDataTypes.None, -1, LocationTypes.Unknown, -1));

														// Jump to get events for tools that are still assigned to a device
														if (new IssuedToolDb(connection).GetCountOfIssuedAndManagedOutFromDevice(jumpTarget.Id) > 0)
														{
															// This entry is added only while at least one tool
															// counted by GetCountOfIssuedAndManagedOutFromDevice
															// remains for the device location.
															jumpToList.Add(new HotLinkMenuItemVM(loc.DisplayName, HotLinkTargetTypes.LocationKeyBoxEvents, jumpTarget.Id, true, EventLogDataTypes.None, -1, LocationTypes.Unknown, -1));
														}
													}
												}
											}
											break;
										case HotLinkObjectTypes.IssuedTool:
											// The status types loaded in the first pass are handed
											// to the display getter here.
											WcfToolDisplay issuedToolDisp = new WcfToolDisplayGetter(connection, info.UserDefinedFieldCache, statusTypes).GetByPrimaryKey(jumpTarget.Id);
											if (issuedToolDisp != null)
											{
												jumpToList.Add(new HotLinkMenuItemVM(issuedToolDisp.MasterTool.PartNumber, HotLinkTargetTypes.IssuedTool, issuedToolDisp.Tool.ID, true, EventLogDataTypes.None, -1, LocationTypes.Unknown, -1));
												jumpToList.Add(new HotLinkMenuItemVM(issuedToolDisp.MasterTool.PartNumber, HotLinkTargetTypes.MasterTool, issuedToolDisp.MasterTool.Id, true, EventLogDataTypes.None, -1, LocationTypes.Unknown, -1));

												// The device location type is looked up only when
												// the tool sits in a device; otherwise it stays null
												// and the forensics entry gets Unknown.
												LocationTypes?currentLocationType = issuedToolDisp.Tool.DeviceLocationID == null
												? null
													: (new WcfLocationGetter(connection).GetByPrimaryKey((int)issuedToolDisp.Tool.DeviceLocationID)?.LocationType);
												// The forensics entry carries the device location
												// id, its type and the pocket's drawer, with -1 for
												// the drawer when there is no pocket.
												forensicsList.Add(new HotLinkMenuItemVM(issuedToolDisp.MasterTool.PartNumber, HotLinkTargetTypes.EventLog, issuedToolDisp.Tool.ID, true, EventLogDataTypes.Tools, issuedToolDisp.Tool.DeviceLocationID, currentLocationType ?? LocationTypes.Unknown, issuedToolDisp.Pocket?.Drawer ?? -1));
												// An issued tool adds jumps to its holder; employee
												// and location entries are always added, with the
												// permission result passed where other entries pass
												// true.
												if (issuedToolDisp.IssuedTool != null)
												{
													LocationTreeDb locTreeDb = new LocationTreeDb(connection);
													if (issuedToolDisp.IssuedTool.Employee != null)
													{
														// Permission is checked at the holder's own home
														// location, not at the tool's.
														bool empPerm = locTreeDb.PermissionCheck(info.CurrentEmployee.Id, issuedToolDisp.IssuedTool.Employee.HomeLocationId, Permissions.EmployeeView);
														jumpToList.Add(new HotLinkMenuItemVM(issuedToolDisp.IssuedTool.Employee.DisplayName, HotLinkTargetTypes.Employee, issuedToolDisp.IssuedTool.Employee.Id, empPerm, EventLogDataTypes.None, -1, LocationTypes.Unknown, -1));
													}
													if (issuedToolDisp.IssuedTool.Location != null)
													{
														bool locPerm = locTreeDb.PermissionCheck(info.CurrentEmployee.Id, issuedToolDisp.IssuedTool.Location.Id, Permissions.LocationView);
														jumpToList.Add(new HotLinkMenuItemVM(issuedToolDisp.IssuedTool.Location.DisplayName, HotLinkTargetTypes.Location, issuedToolDisp.IssuedTool.Location.Id, locPerm, EventLogDataTypes.None, -1, LocationTypes.Unknown, -1));
													}
												}
												else if (!issuedToolDisp.MasterTool.IssueBehavior.IsDurable())
												{
													// Consumable || Loanable || RotableTotal ... technically only Consumable could be in use
													bool toolPerm = (new LocationTreeDb(connection)).PermissionCheck(info.CurrentEmployee.Id, issuedToolDisp.HomeLocation.Id, Permissions.ToolEdit);
													// Added straight to results, not to the Jump To
													// submenu; since the headers are inserted at index 0
													// afterwards, this entry lands below them.
													results.Add(new HotLinkMenuItemVM(issuedToolDisp.MasterTool.PartNumber, HotLinkTargetTypes.InUseTool, issuedToolDisp.Tool.ID, toolPerm, EventLogDataTypes.None, -1, LocationTypes.Unknown, -1));
												}
											}
											break;
										case HotLinkObjectTypes.MasterTool:
											WcfMasterTool masterTool = new WcfMasterToolGetter(connection, info.UserDefinedFieldCache).GetByPrimaryKey(jumpTarget.Id);
											if (masterTool != null)
											{
												jumpToList.Add(new HotLinkMenuItemVM(masterTool.PartNumber, HotLinkTargetTypes.MasterTool, jumpTarget.Id, true, EventLogDataTypes.None, -1, LocationTypes.Unknown, -1));
											}
											break;
										case HotLinkObjectTypes.PersonalTool:
											WcfPersonalTool personalTool = null;
											try
											{
												info.ServiceWrapper.TryServiceOp_Exception<Exception>(ConditionLocations.PersonalToolInfoJumpToOperation, () =>
												{
													personalTool = info.ServiceInterface.GetPersonalTool(jumpTarget.Id);
												});
											}
											catch (Exception ex) // If it is missing, nothing will return ... JumpTo window will forward blank display, that is ok
											{
												Log.Write(Log.Type.Normal, string.Format("Error pulling personal tool from service: {0}", ex));
											}

											// A failed service call only logs, so a missing
											// personal tool simply yields no jump entry.
											if (personalTool != null)
											{
												jumpToList.Add(new HotLinkMenuItemVM(personalTool.Description + " - " + personalTool.OwnerDisplayName, HotLinkTargetTypes.PersonalTool, personalTool.Id, true, EventLogDataTypes.None, -1, LocationTypes.Unknown, -1));
											}
											break;
										case HotLinkObjectTypes.Forensics:
											WcfMasterTool masterToolForensics = new WcfMasterToolGetter(connection, info.UserDefinedFieldCache).GetByPrimaryKey(jumpTarget.Id);
											if (masterToolForensics != null)
											{
												// Forensics options are looked up as master tools,
												// and the entry uses the master tool's part number
												// and id.
												jumpToList.Add(new HotLinkMenuItemVM(masterToolForensics.PartNumber, HotLinkTargetTypes.Forensics, masterToolForensics.Id, true, EventLogDataTypes.None, -1, LocationTypes.Unknown, -1));
											}
											break;
										default:
											// nothing to be done
											break;
									}
								}

								// Remove the portions that should be part of tabbed browsing, since we don't have tabbed browsing yet
								if (!info.GuiType.SupportsHotLinkTabNavigation())
								{
									// Only the GUI type decides this; both lists are filtered with
									// the same rule, and a list emptied here is not shown at all.
									jumpToList.RemoveAll(j => j.CommandData?.NavigationOperation?.Type.IsTabTarget() == true);
									forensicsList.RemoveAll(j => j.CommandData?.NavigationOperation?.Type.IsTabTarget() == true);
								}

								// Sort forensics ahead of jump to
								if (forensicsList.Count > 0)
								{
									// Forensics is inserted first and Jump To second at index 0,
									// so the final order is Jump To, then Forensics, then
									// everything else.
									results.Insert(0, new HotLinkMenuItemVM(GUIStrings.Forensics, forensicsList));
								}

								// Sort jump to to the top
								if (jumpToList.Count > 0)
								{
									results.Insert(0, new HotLinkMenuItemVM(GUIStrings.JumpTo, jumpToList));
								}
							}
							break;
						// Case is sorted to the end of the list
						case HotLinkMenuGroupTypes.UpdateStatusType:
							// One child per status type, all under a single parent entry appended
							// at the end.
							List<HotLinkMenuItemVM> statusUpdates = new List<HotLinkMenuItemVM>();
							// SubId holds the status type id; for example three options with SubId
							// 4 give one child labelled with that status name and "(3)", carrying
							// three targets.
							foreach (IGrouping<int, HotLinkOption> statusTypeGroup in typeGroup.GroupBy(tg => tg.SubId))
							{
								// The status type id must be present in statusTypes, because First
								// is used without a fallback.
								statusUpdates.Add(new HotLinkMenuItemVM(string.Format("{0} ({1})", statusTypes.First(st => st.Id == statusTypeGroup.Key).DisplayName, statusTypeGroup.Count()), HotLinkMenuGroupTypes.UpdateStatusType, statusTypeGroup.Key, statusTypeGroup.Select(stg => new MassEditTarget(stg.Id, stg.HomeLocationId, stg.HomeLocationId2)).ToList()));
							}
							results.Add(new HotLinkMenuItemVM($"{GUIStrings.Clear} {GUIStrings.Status}:", statusUpdates));
							break;
						// Case is sorted to the end of the list
						case HotLinkMenuGroupTypes.ChangeToolInventory:
							// The inventory entry appears only for a single option, whose Id is
							// read as an employee id; more than one option adds nothing.
							if (typeGroup.Count() == 1)
							{
								int empId = typeGroup.First().Id;
								using (DbConnection connection = DalFactory.GetDbConnection(info.DbConnectionString))
								{
									connection.Open();
									WcfEmployee emp = new WcfEmployeeGetter(connection).GetByPrimaryKey(empId);
									if (emp != null)
									{
										results.Add(new HotLinkMenuItemVM(emp.DisplayName, HotLinkTargetTypes.Inventory, emp.Id));
									}
								}
							}
							break;
						// Case is sorted to the end of the list
						case HotLinkMenuGroupTypes.DeliverTool:
							{
								// Despite the group name, this case builds deactivation entries:
								// one for issued tools and one for master tools.
								IEnumerable<IGrouping<HotLinkObjectTypes, HotLinkOption>> objGroup = typeGroup.GroupBy(hl => hl.ObjectType);
								IGrouping<HotLinkObjectTypes, HotLinkOption> tools = objGroup.FirstOrDefault(g => g.Key == HotLinkObjectTypes.IssuedTool);
								IGrouping<HotLinkObjectTypes, HotLinkOption> masterTools = objGroup.FirstOrDefault(g => g.Key == HotLinkObjectTypes.MasterTool);
								// toolCount is null when there are no issued tools, and a null
								// compared with 0 is false, so the block is skipped.
								int? toolCount = tools?.Count();
								if (toolCount > 0)
								{
									string toolDeactivateTitle;
									if (toolCount == 1)
									{
										// We want a more specific title for a single tool where we can read data
										using (DbConnection connection = DalFactory.GetDbConnection(info.DbConnectionString))
										{
											connection.Open();
											WcfToolDisplay tool = new WcfToolDisplayGetter(connection, info.UserDefinedFieldCache, statusTypes).GetByPrimaryKey(tools.First().Id);
											// A single tool is offered only if found, active, not
											// in a pocket and not personal; otherwise the break
											// leaves the whole case, so the master tool entry
											// below is not built either.
											if (tool != null && !tool.Tool.Deactivated && tool.Pocket == null && tool.MasterTool.IssueBehavior != IssueBehavior.Personal)
											{
												toolDeactivateTitle = $"{GUIStrings.Deactivate} {tool.MasterTool.PartNumber}";
											}
											else
											{
												// nothing to do ... can't add it until we know we can add it
												break;
											}
										}
									}
									else
									{
										// With several tools no record is read and the title only
										// shows the count, for example "Deactivate: (4 Tools)"
										// built from the localized strings.
										toolDeactivateTitle = $"{GUIStrings.Deactivate}: ({toolCount} {GUIStrings.Tools})";
									}

									// Each target carries the tool id and home location, with -1
									// for the second location.
									results.Add(new HotLinkMenuItemVM(toolDeactivateTitle, HotLinkMenuGroupTypes.DeliverTool, -1, tools.Select(tg => new MassEditTarget(tg.Id, tg.HomeLocationId, -1)).ToList()));
								}
								if (masterTools != null && masterTools.Count() > 0)
								{
									string toolDeactivateTitle;
									if (masterTools.Count() == 1)
									{
										// We want a more specific title for a single tool where we can read data
										using (DbConnection connection = DalFactory.GetDbConnection(info.DbConnectionString))
										{
											connection.Open();
											WcfMasterTool masterTool = new WcfMasterToolGetter(connection, info.UserDefinedFieldCache).GetByPrimaryKey(masterTools.First().Id);
											// Same rule for a single master tool: it must be
											// found, active and not personal, or the break ends
											// the case.
											if (masterTool != null && !masterTool.Deactivated && masterTool.IssueBehavior != IssueBehavior.Personal)
											{
												toolDeactivateTitle = $"{GUIStrings.Deactivate} {masterTool.PartNumber}";
											}
											else
											{
												// nothing to do ... can't add it until we know we can add it
												break;
											}
										}
									}
									else
									{
										toolDeactivateTitle = $"{GUIStrings.Deactivate}: ({masterTools.Count()} {GUIStrings.MasterTools})";
									}

									// Master tool targets are built as MultiUseMassEditTarget
									// tagged with the MasterTool type and cast to the base type
									// for the shared list.
									results.Add(new HotLinkMenuItemVM(toolDeactivateTitle, HotLinkMenuGroupTypes.DeliverTool, -1, masterTools.Select(tg => new MultiUseMassEditTarget(tg.Id, tg.HomeLocationId, -1, HotLinkObjectTypes.MasterTool)).Cast<MassEditTarget>().ToList()));
								}
							}
							break;
						// Case is sorted to the end of the list
						case HotLinkMenuGroupTypes.MapToDevice:
							{
								// Issued and personal tools travel together in this group and are
								// split so that each kind gets its own target type.
								List<HotLinkOption> issuedToolOptions = typeGroup.Where(t => t.ObjectType == HotLinkObjectTypes.IssuedTool).ToList();
								List<HotLinkOption> personalToolOptions = typeGroup.Where(pt => pt.ObjectType == HotLinkObjectTypes.PersonalTool).ToList();
								WcfToolDisplay tool = null;
								using (DbConnection connection = DalFactory.GetDbConnection(info.DbConnectionString))
								{
									connection.Open();
									//if not lab system, exit
									if (!(new LocationDb(connection)).HasActiveLocationType(LocationTypes.LabSystem))
									{
										// Without an active lab-system location type this break
										// leaves the MapToDevice case before any entry is built;
										// the using block still disposes the connection.
										break;
									}
									HotLinkOption soleToolChange = issuedToolOptions.FirstOrDefault();
									if (soleToolChange != null)
									{
										tool = new WcfToolDisplayGetter(connection, info.UserDefinedFieldCache, statusTypes).GetByPrimaryKey(soleToolChange.Id);
									}
								}
								// The count includes both kinds, so the specific single-tool title
								// is used only when exactly one option of either kind exists.
								int toolCount = typeGroup.Count();
								string deliverTitle;
								// For one issued tool the record must be found, active and not
								// personal; for one personal tool the service must return it;
								// failing either, no entry is added.
								if (toolCount == 1)
								{
									// We want a more specific title for a single tool where we can read data
									if (issuedToolOptions.Count() == 1)
									{
										// We want a more specific title for a single tool where we can read data
										if (tool != null && !tool.Tool.Deactivated && tool.MasterTool.IssueBehavior != IssueBehavior.Personal) // Personal check will get handled by the person delivery below
										{
											deliverTitle = $"{GUIStrings.Deliver} {tool.MasterTool.PartNumber}";
										}
										else
										{
											// nothing to do ... can't add it until we know we can add it
											break;
										}
									}
									else
									{
										WcfPersonalTool personalTool = null;
										try
										{
											info.ServiceWrapper.TryServiceOp_Exception<Exception>(ConditionLocations.PersonalToolInfoJumpToOperation, () =>
											{
												personalTool = info.ServiceInterface.GetPersonalTool(typeGroup.First().Id);
											});
										}
										catch (Exception ex)
										{
											Log.Write(Log.Type.Normal, string.Format("Error pulling personal tool from service: {0}", ex));
										}
										if (personalTool != null)
										{
											deliverTitle = $"{GUIStrings.DeliverPersonalTool} {personalTool.PartNumber}";
										}
										else
										{
											// nothing to do ... can't add it until we know we can add it
											break;
										}
									}
								}
								else
								{
									deliverTitle = $"{GUIStrings.Deliver}: ({toolCount} {GUIStrings.Tools})";
								}

								List<MassEditTarget> targets = new List<MassEditTarget>();
								targets.AddRange(issuedToolOptions.Select(tg => new MassEditTarget(tg.Id, tg.HomeLocationId, -1)).ToList());
								targets.AddRange(personalToolOptions.Select(ptg => new PersonalToolMassEditTarget(ptg.Id, ptg.HomeLocationId, -1)).ToList());
								// With no service interface the entry is still added, with an
								// offline suffix on the title and false as the last argument.
								if (info.ServiceInterface == null)
								{
									deliverTitle = $"{deliverTitle} ({GUIStrings.Offline})";
								}

								results.Add(new HotLinkMenuItemVM(deliverTitle, HotLinkMenuGroupTypes.MapToDevice, -1, targets, info.ServiceInterface != null));
							}
							break;
						// Case is sorted to the end of the list
						case HotLinkMenuGroupTypes.MarkToolAsUsed:
							{
								// Built like the MapToDevice case but without the lab-system gate,
								// and the single-tool title needs a process status.
								List<HotLinkOption> issuedToolOptions = typeGroup.Where(t => t.ObjectType == HotLinkObjectTypes.IssuedTool).ToList();
								List<HotLinkOption> personalToolOptions = typeGroup.Where(pt => pt.ObjectType == HotLinkObjectTypes.PersonalTool).ToList();
								WcfToolDisplay tool = null;
								List<WcfToolStatus> toolProcStats = null;
								using (DbConnection connection = DalFactory.GetDbConnection(info.DbConnectionString))
								{
									connection.Open();
									HotLinkOption soleToolChange = issuedToolOptions.FirstOrDefault();
									if (soleToolChange != null)
									{
										tool = new WcfToolDisplayGetter(connection, info.UserDefinedFieldCache, statusTypes).GetByPrimaryKey(soleToolChange.Id);
										// The status rows are read only for the first issued tool,
										// as the single-tool title test is the only place they are
										// used.
										toolProcStats = new WcfToolStatusGetter(connection).FilterByToolId(soleToolChange.Id);
									}
								}
								int toolCount = typeGroup.Count();
								string processTitle;
								if (toolCount == 1)
								{
									// We want a more specific title for a single tool where we can read data
									if (issuedToolOptions.Count() == 1)
									{
										// We want a more specific title for a single tool where we can read data
										if (tool != null && !tool.Tool.Deactivated && (toolProcStats.FirstOrDefault(ts => ((ToolStatuses)ts.StatusID).IsToolProcessStatus()) != null))
										{
											processTitle = $"{GUIStrings.Complete}: {GUIStrings.Process} {tool.MasterTool.PartNumber}";
										}
										else
										{
											// nothing to do ... can't add it until we know we can add it
											break;
										}
									}
									else
									{
										WcfPersonalTool personalTool = null;
										try
										{
											info.ServiceWrapper.TryServiceOp_Exception<Exception>(ConditionLocations.PersonalToolInfoJumpToOperation, () =>
											{
												personalTool = info.ServiceInterface.GetPersonalTool(typeGroup.First().Id);
											});
										}
										catch (Exception ex)
										{
											Log.Write(Log.Type.Normal, string.Format("Error pulling personal tool from service: {0}", ex));
										}
										if (personalTool != null)
										{
											processTitle = $"{GUIStrings.Complete}: {GUIStrings.Process} {personalTool.PartNumber}";
										}
										else
										{
											// nothing to do ... can't add it until we know we can add it
											break;
										}
									}
								}
								else
								{
									// With several options no records are checked, and every
									// issued and personal tool becomes a target.
									processTitle = $"{GUIStrings.Complete}: {GUIStrings.Process} ({toolCount} {GUIStrings.Tools})";
								}

								List<MassEditTarget> targets = new List<MassEditTarget>();
								targets.AddRange(issuedToolOptions.Select(tg => new MassEditTarget(tg.Id, tg.HomeLocationId, -1)).ToList());
								targets.AddRange(personalToolOptions.Select(ptg => new PersonalToolMassEditTarget(ptg.Id, ptg.HomeLocationId, -1)).ToList());
								// As for delivery, a missing service interface adds an offline
								// suffix and passes false as the last argument.
								if (info.ServiceInterface == null)
								{
									processTitle = $"{processTitle} ({GUIStrings.Offline})";
								}

								results.Add(new HotLinkMenuItemVM(processTitle, HotLinkMenuGroupTypes.MarkToolAsUsed, -1, targets, info.ServiceInterface != null));
							}
							break;
						// Case is sorted to the end of the list
						case HotLinkMenuGroupTypes.ChangeHomeLocation:
							// One tool is offered only if it has no parent tool and is not
							// personal; several tools are added by count without reading any
							// records.
							if (typeGroup.Count() == 1)
							{
								using (DbConnection connection = DalFactory.GetDbConnection(info.DbConnectionString))
								{
									connection.Open();
									WcfToolDisplay tool = new WcfToolDisplayGetter(connection, info.UserDefinedFieldCache, statusTypes).GetByPrimaryKey(typeGroup.First().Id);
									if (tool != null && tool.Tool.ParentToolID == null && tool.MasterTool.IssueBehavior != IssueBehavior.Personal) // Change home location doesn't support personal tools
									{
										results.Add(new HotLinkMenuItemVM($"{GUIStrings.ChangeHomeLocation} {tool.MasterTool.PartNumber}", HotLinkMenuGroupTypes.ChangeHomeLocation, -1, typeGroup.Select(tg => new MassEditTarget(tg.Id, tg.HomeLocationId, -1)).ToList()));
									}
								}
							}
							else
							{
								int count = typeGroup.Count();
								// For example five options give a title ending in "(5 Tools)" and
								// five targets.
								results.Add(new HotLinkMenuItemVM($"{GUIStrings.ChangeHomeLocation}: ({count} {GUIStrings.Tools})", HotLinkMenuGroupTypes.ChangeHomeLocation, -1, typeGroup.Select(tg => new MassEditTarget(tg.Id, tg.HomeLocationId, -1)).ToList()));
							}
							break;
						// Case is sorted to the end of the list
						case HotLinkMenuGroupTypes.SelectionAction:
							// Tag printing entries are built only when the configured printers
							// support it; the extra out value is discarded.
							if (BarcodeLabelMaker.IsPrintSupported(info.Printers, out _))
							{
								if (typeGroup.Count() == 1)
								{
									using (DbConnection connection = DalFactory.GetDbConnection(info.DbConnectionString))
									{
										connection.Open();
										WcfToolDisplay tool = new WcfToolDisplayGetter(connection, info.UserDefinedFieldCache, statusTypes).GetByPrimaryKey(typeGroup.First().Id);
										// A single tool gets a specific tag entry, which is added
										// only when one is returned.
										HotLinkMenuItemVM tagItem = MassToolPrintTagsVM.GetHotLinkMenuItem(tool.Tool, tool.MasterTool);
										if (tagItem != null)
										{
											results.Add(tagItem);
										}
									}
								}
								else
								{
									// Several tools are passed as raw options and one combined tag
									// entry is appended.
									results.Add(MassToolPrintTagsVM.GetHotLinkMenuItem(typeGroup.ToList()));
								}
							}
							break;
						default:
							// Do nothing
							break;
					}
				}
			}

			// If the query results empty out for any reason, notify the user there were no results
			if (results.Count == 0)
			{
				// This covers unsupported GUI types and every option filtered out; a count header
				// alone already makes results non-empty, so no placeholder is added then.
				results.Add(new HotLinkMenuItemVM($"({GUIStrings.NoOptions})", new List<HotLinkMenuItemVM>(0)));
			}

			return results;
		}
	}
}
