/*
 * Converts between the stored configuration and its API resource. Reading copies the id and the
 * enabled flag, while writing copies back only the enabled flag, so the resource's Id never
 * changes the model.
 */
namespace Octopus.Server.Extensibility.OctopusApprovals.Configuration
{
    static class OctopusApprovalsConfigurationMapper
    {
        public static OctopusApprovalsConfigurationResource MapToResource(OctopusApprovalsConfiguration model)
        {
            return new OctopusApprovalsConfigurationResource
            {
                Id = model.Id,
                IsEnabled = model.IsEnabled
            };
        }

        public static void ModifyModel(OctopusApprovalsConfigurationResource resource, OctopusApprovalsConfiguration model)
        {
            model.IsEnabled = resource.IsEnabled;
        }
    }
}
