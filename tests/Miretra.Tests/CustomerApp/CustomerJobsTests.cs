using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Miretra.LocalizedResources;
using Miretra.Models.Customer;
using Miretra.Models.Enums;
using Miretra.Shared.Customer.Vm;
using Xunit;

namespace Miretra.Tests.CustomerApp
{
    /// <summary>
    /// One test per job of the customer app, through its view models against the MiretraApi stand-in.
    /// </summary>
    [Collection("SimpleIoc")]
    public class CustomerJobsTests : IDisposable
    {
        private readonly CustomerApp _app = new CustomerApp();

        public void Dispose() => _app.Dispose();

        [Fact]
        public async Task CashOrderIsPlacedAndItsStatusFollowsTheDriver()
        {
            await _app.LogIn();
            await _app.NewOrder("vendor-grocery");
            await _app.Fill(("prod-milk", 2), ("prod-bread", 1));
            var checkout = await _app.Checkout();
            Assert.True(checkout.OrderValid, string.Join("|", _app.Dialogs.Titles));
            checkout.ChangePaymentMethodCommand.Execute(PaymentMethod.Cash);
            checkout.ProcessOrderCommand.Execute(null);
            await CustomerApp.Until(() => checkout.OrderSuccess);

            var status = _app.Get<OrderStatusVm>();
            checkout.GoToOrderStatusCommand.Execute(null);
            await status.OnNewPageNavigatedTo();
            Assert.Equal(2, status.Step);

            _app.Api.Store.Orders.Change("ord-1003", o => MiretraApi.Orders.SetStatus(o, "SendingToTheRecipient"));
            await CustomerApp.Until(() => status.Step == 3);
            status.GoBackCommand.Execute(null);
        }
    }
}
