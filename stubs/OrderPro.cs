// Stand-in for the OrderPro order service and its OMS client. OrderPro charges the card, so this
// stand-in answers unpaid: every order is declined with the site's ValidationTryAgain message.
using System;

namespace api.orderpro.com.services._2011._04.types
{
    public enum OrderRequestStatusEnum { Success, Failure, Declined }

    public class OrderResponse
    {
        public OrderRequestStatusEnum Status { get; set; }
        public string ErrorMessage { get; set; }
        public Guid CustomerExternalId { get; set; }
        public string OrderId { get; set; }
    }
}

namespace OMS
{
    using api.orderpro.com.services._2011._04.types;

    public static class WCFExtensions
    {
        public const string DeclinedMessage = "Your card was declined. Please check your card details and try again.";

        public static OrderResponse CreateNewOrder(int visitId, string productId, string ipAddress,
            string billingAddress1, string billingPhone, string billingCity, string billingEmail, string billingFname,
            string billingLname, string billingCounty, string billingZip,
            string shippingAddress1, string shippingPhone, string shippingCity, string shippingEmail, string shippingFname,
            string shippingLname, string shippingCounty, string shippingZip,
            string ccNumber, string cvv2, string nameOnCard, int expMonth, int expYear, int saleProcessId, int quantity)
        {
            return new OrderResponse { Status = OrderRequestStatusEnum.Declined, ErrorMessage = DeclinedMessage };
        }
    }
}
