/*
 * Caller-supplied details for starting an add-card flow: the callback address, the cardholder's
 * name and contacts, and a sequence number.
 */
namespace AlnoVio.IPG.Models;

public class InitialAddCardData
{
    public string callback_url { get; set; }
    public string first_name { get; set; }
    public string last_name { get; set; }
    public string email { get; set; }
    public string phone { get; set; }
    public string sequence_no { get; set; }
}
