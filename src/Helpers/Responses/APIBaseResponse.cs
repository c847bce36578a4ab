/*
 * Generic envelope: a numeric status plus a data payload of any shape.
 */
namespace AlnoVio.Helpers.Responses;

internal class APIBaseResponse
{
    public int status { get; set; }
    /// <summary>
    /// Typed object so any payload binds and can later be read as a concrete model.
    /// </summary>
    public object data { get; set; }
}
