/*
 * Three kinds of craft artifact slot: single, multi and video.
 */
using System;

public enum CraftArtifactSlotType
{
    Single,
    Multi,
    Video
}
