using System;
using System.Security.Cryptography;
using System.Text.Json;
using System.Net.Http;

namespace GaldaTia.Services;

public sealed class ActivationCodePayload
{
    public string Hwid { get; set; } = "";
    public DateTime ExpiryUtc { get; set; }
    public DateTime IssuedAtUtc { get; set; }
    public string RenewalUrl { get; set; } = "";
    public string Note { get; set; } = "";
}
