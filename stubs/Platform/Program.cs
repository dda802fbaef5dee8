// Stand-ins for the outside servers the app reaches on its charging, refund and vehicle-position paths,
// each under its own path prefix: the charging platform's control and data API (/control/, /charge/),
// the other operator's interconnection platform (/operator/), WeChat Pay's refund query (/wxpay/),
// the GPS tracking service (/gps/) and the SwiftPass payment gateway (/wftpay/).
// Listens where --urls says (run.sh: http://127.0.0.1:8090).
using Platform;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
// Names go out as written (Ret, SuccStat, code …), not camel-cased.
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);

var app = builder.Build();
ChargingPlatform.Map(app);
OperatorPlatform.Map(app);
WxPayRefundQuery.Map(app);
GpsService.Map(app);
SwiftPassGateway.Map(app);
app.Run();
