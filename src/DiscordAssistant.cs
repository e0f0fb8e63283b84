/// <summary>
/// Creates the Discord client on start without requiring the Discord app, sets a fixed presence
/// activity if it initialized, runs its callbacks each frame, and disposes it on destroy.
/// </summary>
public class DiscordAssistant: SingletonMonoBehaviour<DiscordAssistant>
{
	public long ClientId;
	
	public Discord.Discord discord;
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (discord.IsInitialized)
		{
			discord.Dispose();
		}
	}

	private void Start()
	{
		discord = new Discord.Discord(ClientId, (ulong)Discord.CreateFlags.NoRequireDiscord);
        
		if (discord.IsInitialized)
		{
			var activityManager = discord.GetActivityManager();
			var activity = new Discord.Activity()
			{
				State = "Geometry Survivor",
				Details = "Playing",
			};

			activityManager.UpdateActivity(activity, res =>
			{
			});
		}
	}

	private void Update()
	{
		if(discord.IsInitialized)
			discord.RunCallbacks();
	}
}
