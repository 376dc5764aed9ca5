// Stand-in for the BillDesk gateway's browser SDK: loadBillDeskSdk opens the stand-in's payment page for the
// order and its token, in a child window (whose answer comes back by postMessage) or in the same window.
const gateway = new URL('/', import.meta.url);

window.loadBillDeskSdk = function (config) {
    const flow = config.flowConfig;
    const page = new URL('pay', gateway);
    page.search = new URLSearchParams({ bdorderid: flow.bdOrderId, token: flow.authToken, logo: config.merchantLogo || '' });
    if (!flow.childWindow) {
        window.location.href = page;
        return;
    }
    window.addEventListener('message', function (event) {
        if (event.origin === gateway.origin && event.data && event.data.transaction_response)
            config.responseHandler({ status: 200, txnResponse: { transaction_response: event.data.transaction_response } });
    });
    window.open(page, 'billdesk', 'width=600,height=700');
};
