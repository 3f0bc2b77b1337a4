// Stand-in for the engine's (Monocle) random chooser: holds the choices (particle textures here).
using System.Collections.Generic;

namespace Monocle;

public class Chooser<T>
{
    public List<T> Choices;

    public Chooser(params T[] choices)
    {
        Choices = new List<T>(choices);
    }
}
