/*
 * Serves a page whose only content is a script that closes the current browser window;
 * TestCreateOrder sends this route's address as its return URL.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Data;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Web.Framework.Controllers;
using Nop.Plugin.Payments.Billdesk.Services;

namespace Nop.Plugin.Payments.Billdesk.Controllers
{
    public class BilldeskAutoClose : Controller
    {
        public void Autoclose()
        {
            Response.WriteAsync("<script language='javascript'>window.close();</script>");
        }
    }
}
