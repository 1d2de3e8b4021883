/*
 * Names four kinds of customization with explicit numbers 0 to 3, so each member keeps its integer
 * value even if the list is reordered.
 */
using System.CodeDom.Compiler;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ToolControlSystem.CustomClasses;
using ToolControlSystem.Globalization;

namespace ToolControlSystem.Enums
{
    public enum CustomizationTypes
    {
        AdminDashboard = 0,
        ToolCribDashboard = 1,
        ToolDisplay = 2,
        PortalDashboard = 3,
    }
}
