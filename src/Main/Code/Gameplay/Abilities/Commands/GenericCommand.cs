/*
 * Wraps either a coroutine or a plain action as a game command; Run replays the coroutine's
 * yielded values, or calls the action once and yields a single null.
 */
using System.Collections;

public class GenericCommand : GameCommand
{
    private readonly IEnumerator _routine;
    private readonly System.Action _action;

    public GenericCommand(IEnumerator routine)
    {
        _routine = routine;
    }

    public GenericCommand(System.Action action)
    {
        _action = action;
    }

    public override GameCommandType Type
    {
        get { return GameCommandType.Generic; }
    }

    public override IEnumerator Run()
    {
        if (_routine != null)
        {
            // The routine is used up as it runs, so a second Run yields nothing more; with neither
            // a routine nor an action set, Run ends at once.
            while (_routine.MoveNext())
            {
                yield return _routine.Current;
            }
        }
        else if (_action != null)
        {
            _action();
            yield return null;
        }
    }
}
