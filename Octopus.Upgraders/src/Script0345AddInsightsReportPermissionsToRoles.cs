/*
 * Gives seven built-in user roles Insights report permissions that match the project permissions
 * they already hold. Each role's JSON is streamed from UserRole. Every granted ProjectView,
 * ProjectEdit, ProjectCreate or ProjectDelete is mapped to the matching InsightsReport permission,
 * and the mapped ones are appended to GrantedSpacePermissions and written back to the row. Roles
 * with none of those project permissions are left untouched.
 */
using System.Data;
using DbUp.Engine;
using DbUp.Engine.Output;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0345AddInsightsReportPermissionsToRoles : UpgradeScript
    {
        static readonly string[] RelatedProjectPermissions = new[] { "ProjectView", "ProjectEdit", "ProjectCreate", "ProjectDelete" };

        public override void UpgradeExportSet(Upgraders.ExportSet.IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            foreach (var role in GetUserRolesToUpdate(commandExecutor))
            {
                var reportPermissions = CreateSameReportPermissionsAsProjectForRole(role);

                // Skipping empty results avoids rewriting rows that would not change.
                if (reportPermissions.Length == 0)
                    continue;

                AddReportPermissionsToRole(commandExecutor, role, reportPermissions);
            }
        }

        static IEnumerable<UserRole> GetUserRolesToUpdate(IDbCommandExecutor commandExecutor)
        {
            return commandExecutor.Stream(@"
                SELECT Id, JSON 
                FROM [dbo].[UserRole] 
                WHERE Id IN (
                  'userroles-deploymentcreator', 
                  'userroles-projectcontributor', 
                  'userroles-projectdeployer', 
                  'userroles-projectinitiator', 
                  'userroles-projectlead', 
                  'userroles-projectviewer', 
                  'userroles-spacemanager'
                )", r => new UserRole(r));
        }

        class UserRole
        {
            public UserRole(IDataRecord record)
            {
                Id = (string)record["Id"];
                Json = (string)record["JSON"];
            }

            public string Id { get; }
            public string Json { get; private set; }

            /// <summary>
            /// Each get parses the stored JSON afresh and reads the GrantedSpacePermissions array
            /// as strings. The setter rewrites only that property and reserialises the whole
            /// document without indentation, so Json holds the updated text for the later UPDATE.
            /// </summary>
            public string[] GrantedSpacePermissions
            {
                get => JsonConvert.DeserializeObject<JObject>(Json)!["GrantedSpacePermissions"]!
                        .Value<JArray>()!
                        .Values<string>()
                        .ToArray();
                set
                {
                    var json = JsonConvert.DeserializeObject<JObject>(Json)!;
                    json["GrantedSpacePermissions"] = new JArray(value);
                    Json = JsonConvert.SerializeObject(json, Formatting.None);
                }
            }
        }

        /// <summary>
        /// Example: a role holding ProjectView, ProjectEdit and DeploymentCreate yields
        /// InsightsReportView and InsightsReportEdit, in the order of the role's existing
        /// permissions.
        /// </summary>
        static string[] CreateSameReportPermissionsAsProjectForRole(UserRole role)
        {
            return role.GrantedSpacePermissions
                       .Where(p => RelatedProjectPermissions.Contains(p))
                       .Select(permission => permission.Replace("Project", "InsightsReport"))
                       .ToArray();
        }

        static void AddReportPermissionsToRole(IDbCommandExecutor commandExecutor, UserRole role, string[] reportPermissions)
        {
            // Existing permissions keep their order and the new ones go at the end. The setter
            // must run before the parameters are built so that role.Json carries the change.
            role.GrantedSpacePermissions = role.GrantedSpacePermissions.Concat(reportPermissions).ToArray();

            var parameters = new Dictionary<string, object>
            {
                { "json", role.Json },
                { "id", role.Id },
            };

            commandExecutor.ExecuteNonQuery("UPDATE dbo.UserRole SET [JSON] = @json WHERE Id = @id", parameters);
        }
    }
}
