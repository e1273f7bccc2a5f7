using UnityEngine;

public class InternetReachability {
    public static bool TestConnection() {
        // Creating WWW starts the request, and error is read at once without yielding.
        WWW www = new WWW("www.google.com");
        return www.error == null;
    }
}
