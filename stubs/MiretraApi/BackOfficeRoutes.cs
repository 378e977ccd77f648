// Stand-in for the Miretra backend: the back office's part that the apps wait on. The fleet manager starts
// a driver's shift (POST) and ends it (DELETE, which also ends the driver's sessions); the operator sets an
// order's status (PUT backoffice/orders/{id}/status with {"status": "..."}) and reads the last SMS code sent
// to a phone (GET backoffice/sms/{phone}). No session is asked: the stand-in listens on the loopback address only.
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

            app.MapPut("backoffice/orders/{id}/status", async (HttpContext context, string id) =>
            {
                var status = (string)(await Http.Body(context))["status"];
                if (!Orders.IsKnownStatus(status))
                {
                    return Http.Message(StatusCodes.Status400BadRequest, "Unknown status");
                }

                var order = store.Orders.Change(id, o => Orders.SetStatus(o, status));
                return order == null ? Http.Message(StatusCodes.Status404NotFound, "Order not found") : Http.Json(order);
            });

            app.MapGet("backoffice/sms/{phone}", (string phone) =>
            {
                var sent = store.LastCode(CustomerRoutes.Phone(phone));
                return sent == null ? Http.Message(StatusCodes.Status404NotFound, "No SMS sent") : Http.Json(sent);
            });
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
