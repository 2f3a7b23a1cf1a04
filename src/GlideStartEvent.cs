/*
 * Marked Obsolete, so each reference draws a build warning; declares no members.
 */
using System;

[Obsolete]
public class GlideStartEvent : EventBase {
}
