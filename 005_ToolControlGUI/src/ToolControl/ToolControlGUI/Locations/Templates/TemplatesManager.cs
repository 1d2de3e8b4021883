/*
 * Provides the admin display manager for location templates. The constructor sets a template
 * editor as the details control, a single Name filter, no deactivate support, the template update
 * event and the add/remove template permission. The two overrides read from LocationTemplateDb on
 * a connection the caller supplies: one returns the full template list as screen objects, the
 * other returns one template by id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;

using ToolControl.Database.Update;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using GuiShared.Events;
using ToolControlSystem.Interfaces;
using GuiShared;

namespace ToolControlGUI.Locations.Templates
{
    public class TemplatesManager : BaseDisplayManager
    {
        public TemplatesManager(IDisplayManagerInfo info)
            : base(info, new AdminDisplayManagerConfig {
                DetailsControl = new TemplateMainEditorVM(info),
                FilterChoices = new List<string>
                {
                    GUIStrings.Name,
                },
                SupportsDeactivate = false,
                ObjectUpdateEvent = info.EventManager.GetEvent<TemplateUpdateEvent>(),
                AddPermission = Permissions.AddRemoveTemplate,
            }, ConditionLocations.TemplateMainScreen_Load, ConditionLocations.TemplateMainScreen_PostLoad, ConditionLocations.TemplateMainScreen_ContinueLoad, ConditionLocations.TemplateMainScreen_Edit, ConditionLocations.TemplateMainScreen_NewButton, ConditionLocations.TemplateMainScreen_ToggleState, null, true)
        {
        }

        /// <summary>
        /// This method applies no per-employee filtering; every template that
        /// GetListOfAllTemplatesOnly returns is cast to IScreenObject.
        /// </summary>
        protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
        {
            // Get all templates the user can see
            var allTemplates = new LocationTemplateDb(dbConnection, false).GetListOfAllTemplatesOnly();
            return allTemplates.Cast<IScreenObject>().ToList();
        }

        /// <summary>
        /// The caller owns the connection; it is neither opened nor closed here.
        /// </summary>
        protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
        {
            return new LocationTemplateDb(dbConnection, false).GetById(itemId);
        }
    }
}
