// Stands in for Prime31's Play Games plug-in: the period a leaderboard screen shows.
public enum GPGLeaderboardTimeScope { AllTime }
