/*
 * Declares an empty public class with no members, state or behaviour.
 */
namespace NortaVio.DSS.MyDss.ApiGateway.Infrastructure
{
    public class StreamActionResult
    {
    }
}
