/*
 * Pairs a clan's Clan2 record with the list of its members.
 */
using System.Collections.Generic;

public class Alliance
{
    public Clan2 info;
    public List<ClanMember> members;

    public Alliance(Clan2 info, List<ClanMember> members)
    {
        this.info = info;
        this.members = members;
    }
}
