/*
 * Calls the profanity component directly with no game running: names containing a bad word in
 * mixed case are refused, and chat words are masked with four asterisks.
 */
using UnityEngine;
using Xunit;

public class ProfanityTests
{
    [Fact]
    public void NamesAreRefusedAndChatWordsMasked()
    {
        var profanity = new GameObject("ProfanityController").AddComponent<ProfanityController>();

        Assert.True(profanity.IsBadWord("xXShitLordXx"));
        Assert.False(profanity.IsBadWord("TankCommander"));
        Assert.Equal("well **** that tank", profanity.FilterSentence("well shit that tank"));
        Assert.Equal("good game, all", profanity.FilterSentence("good game, all"));
    }
}
