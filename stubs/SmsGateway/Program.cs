// Stand-in for the SMS gateway: answers SendMessage on each port given and appends every message it
// accepts to the outbox file. Arguments: outbox file, then the ports.
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;

var listener = new HttpListener();
foreach (string port in args[1..]) listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"SMS gateway stand-in on {string.Join(", ", listener.Prefixes)}");
while (true)
{
    var context = await listener.GetContextAsync();
    var request = context.Request;
    string mobile = request.QueryString["Mobile"] ?? "", message = request.QueryString["Message"] ?? "";
    string why = request.Url.AbsolutePath != "/V3.3/json/FarmerRecords/Sms.asmx/SendMessage" ? "no such method"
        : !Regex.IsMatch(mobile, @"^\d{11}$") ? "手机号码须为11位数字"
        : message.Length == 0 ? "消息内容为空"
        : null;
    if (why == null) File.AppendAllText(args[0], $"{request.Url.Port}\t{mobile}\t{message}\n");
    byte[] reply = JsonSerializer.SerializeToUtf8Bytes(new { success = why == null ? "true" : "false", message = why ?? "已发送" });
    context.Response.ContentType = "application/json; charset=utf-8";
    await context.Response.OutputStream.WriteAsync(reply);
    context.Response.Close();
}
