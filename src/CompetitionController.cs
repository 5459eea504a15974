/// <summary>
/// Uses the base match flow unchanged, with no mode-specific overrides.
/// </summary>
public class CompetitionController : AbstractGameModeController
{
}
