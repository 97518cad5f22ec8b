/*
 * Reads input lines until the stream ends. Each valid line sets both sticks and the Start button
 * of one pad through XCI, then advances the scene a whole number of 60 Hz frames with
 * Scene.RunFrame. After each line it prints the state of every active player of the yard's
 * InputManager, then counts leaf colliders within 15 units of the origin and how many of them move
 * faster than .1.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using XboxCtrlrInput;

// Each input line: frames pad leftX leftY rightX rightY start. It sets the pad, runs the frames and prints the yard.
var yard = Yard.Build();
string line;
while ((line = Console.ReadLine()) != null)
{
    var numbers = line.Split(' ', StringSplitOptions.RemoveEmptyEntries)
        .Select(n => float.TryParse(n, NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : float.NaN).ToArray();
    // A field that does not parse becomes NaN and rejects the line; a pad such as 2.5 passes and
    // the cast truncates it to 2.
    if (numbers.Length != 7 || numbers.Any(float.IsNaN) || numbers[1] < 1 || numbers[1] > 4)
    {
        Console.Error.WriteLine("skipped, not seven numbers 'frames pad(1-4) leftX leftY rightX rightY start': " + line);
        continue;
    }
    var pad = (XboxController)(int)numbers[1];
    XCI.SetAxis(pad, XboxAxis.LeftStickX, numbers[2]);
    XCI.SetAxis(pad, XboxAxis.LeftStickY, numbers[3]);
    XCI.SetAxis(pad, XboxAxis.RightStickX, numbers[4]);
    XCI.SetAxis(pad, XboxAxis.RightStickY, numbers[5]);
    XCI.SetButton(pad, XboxButton.Start, numbers[6] == 1);
    // The frame count is compared as a float, so 2.5 runs frames 0, 1 and 2.
    for (int frame = 0; frame < numbers[0]; frame++)
    {
        Scene.RunFrame(1 / 60f);
    }

    int n = 1;
    foreach (var player in yard.Input.ActivePlayers)
    {
        var anim = player.GetComponent<AnimationHandler>();
        var position = player.transform.position;
        Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "player {0} at {1:F2} {2:F2} {3:F2} facing {4} frame {5} depth {6:F2}",
            n++, position.x, position.y, position.z, anim.Dir, anim.Frame, player.GetComponent<IsoItem>().SetDepth));
    }
    var leaves = Physics.OverlapSphere(Vector3.zero, 15, LayerMask.GetMask("leaf"));
    Console.WriteLine($"leaves {leaves.Length} moving {leaves.Count(c => c.GetComponent<Rigidbody>().velocity.magnitude > .1f)}");
}
