using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Tests;

/// <summary>
/// Answers the request body as it reaches an action, for the tests of the request pipeline.
/// </summary>
[Route("test/echo")]
public class EchoController : Controller
{
    [HttpPost]
    public async Task<IActionResult> Echo()
    {
        using var reader = new StreamReader(Request.Body);
        return Content(await reader.ReadToEndAsync());
    }
}
