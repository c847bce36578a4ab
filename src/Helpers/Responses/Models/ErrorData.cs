namespace AlnoVio.Helpers.Responses.Models;

/// <summary>
/// Error payload with a title, a message and a code as text.
/// </summary>
public class ErrorData
{
    public string title { get; set; }
    public string message { get; set; }
    public string code { get; set; }
}
