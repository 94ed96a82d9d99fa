// Stands in for the Facebook SDK (app-event tracking): initialisation completes at once and app events are accepted and dropped.
public static class FB
{
	public delegate void InitDelegate();

	public static void Init(InitDelegate onInitComplete)
	{
		if (onInitComplete != null) onInitComplete();
	}

	public static void ActivateApp() { }
}
