using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Api
{
    /// <summary>
    /// Reads a request's body (JSON or form) into a model.
    /// </summary>
    public interface IApiActionModelBinder
    {
        Task<TModel> BindAsync<TModel>(HttpContext context) where TModel : new();
    }
}
