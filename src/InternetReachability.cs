using UnityEngine;

public class InternetReachability {
    public static bool TestConnection() {
        // Creating WWW starts the request; its error is known only once it is done.
        WWW www = new WWW("www.google.com");
        while (!www.isDone) { }
        return www.error == null;
    }
}
