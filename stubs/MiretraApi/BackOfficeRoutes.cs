// Stand-in for the Miretra backend: the back office's part that the apps wait on. The fleet manager starts
// a driver's shift (POST) and ends it (DELETE, which also ends the driver's sessions). No session is asked:
// the stand-in listens on the loopback address only.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace MiretraApi
{
    public static class BackOfficeRoutes
    {
        public static void Map(IEndpointRouteBuilder app, Store store)
        {
            app.MapPost("backoffice/drivers/{id}/shift", (string id) => SetShift(store, id, true));
            app.MapDelete("backoffice/drivers/{id}/shift", (string id) => SetShift(store, id, false));
        }

        private static IResult SetShift(Store store, string id, bool onShift)
        {
            var driver = store.AccountOf("driver", null, id);
            if (driver == null)
            {
                return Http.Message(StatusCodes.Status404NotFound, "User not found");
            }

            store.ChangeAccount(driver, d => d["onShift"] = onShift);
            if (!onShift)
            {
                store.CloseSessionsOf(id);
            }

            return Http.Json(new { id, onShift });
        }
    }
}
