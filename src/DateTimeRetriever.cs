/*
 * Returns the current time from the Date header of an HTTP response from Google, parsed as UTC. If
 * the request throws a WebException, it falls back to the local clock.
 */
using System;
using System.Globalization;
using System.Net;

public static class DateTimeRetriever {
    public static DateTime GetDateTime() {
        try {
            using (var response = WebRequest.Create("http://www.google.com").GetResponse())
                return DateTime.ParseExact(response.Headers["date"],
                    "ddd, dd MMM yyyy HH:mm:ss 'GMT'",
                    CultureInfo.InvariantCulture.DateTimeFormat,
                    DateTimeStyles.AssumeUniversal);
        } catch (WebException) {
            return DateTime.Now;
        }
    }
}
