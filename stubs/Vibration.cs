// Stand-in for the Vibration plug-in (the device's vibration motor): prints what it would do.
public static class Vibration
{
    public static void Vibrate(float seconds)
    {
        System.Console.WriteLine("vibrate " + seconds + " s");
    }
}
