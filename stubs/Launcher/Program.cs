// The start program: plays the phone's part. It starts the app on the Android stand-in, lets the
// first second pass (the home screen builds its buttons after a short delay) and prints what the
// top window shows.
using System;
using AndroidStandIn;

Host.Launch();
Host.Advance(1000);
Console.WriteLine(Host.Screen());
