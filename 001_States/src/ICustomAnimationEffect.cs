using System.Collections;

// An effect's script that plays its own animation on the target instead of the plain one.
public interface ICustomAnimationEffect
{
	IEnumerator DoCustomStuff(Character target, Effect effect);
}
