using System.Collections.Generic;

/// <summary>
/// Named notices: handlers listen under a name, and a post calls each of them with the sender.
/// </summary>
public sealed class MessageBus
{
	private static readonly MessageBus defaultBus = new MessageBus();
	private readonly Dictionary<string, SelectionChangedHandler> handlers = new Dictionary<string, SelectionChangedHandler>();

	public static MessageBus GetDefault()
	{
		return defaultBus;
	}

	public void AddListener(string name, SelectionChangedHandler handler)
	{
		SelectionChangedHandler existing;
		handlers.TryGetValue(name, out existing);
		handlers[name] = existing + handler;
	}

	public void Post(string name, object sender)
	{
		SelectionChangedHandler handler;
		if (handlers.TryGetValue(name, out handler) && handler != null) handler(sender, null);
	}
}
