using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace WEBAPI
{
    /// <summary>
    /// The property server's start: hosts GetController and PostController under the path base
    /// that the clients call (http://127.0.0.1:8523/LordaliaServer/Web/ on a development machine).
    /// </summary>
    public class Program
    {
        public const string PathBase = "/LordaliaServer/Web";

        public static void Main(string[] pArgs)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(pArgs);
            builder.Services.AddControllers().AddNewtonsoftJson();

            WebApplication app = builder.Build();
            app.UsePathBase(PathBase);
            app.UseRouting();
            app.MapControllers();
            app.Run();
        }
    }
}
