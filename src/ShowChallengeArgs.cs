/*
 * Empty payload passed with ShowChallengeEvent; it carries no data.
 */
using FennoRo.GamePlay;

public class ShowChallengeArgs
{    
    public ShowChallengeArgs()
    {        
    }
}
