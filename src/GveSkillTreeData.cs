/*
 * Holds fixed design data for a skill tree and, per instance, joins it with skill objects placed
 * in a scene. The static data has two parts: an edge list over skill numbers, and records that
 * give each number a size, a colour and a note. The constructor first turns the edge list into
 * two-way adjacency lists of numbers. It then builds one GveSkill per child of a given Transform,
 * indexes the skills by number and tracks the bounds of their positions. Last, it turns each
 * number adjacency into GveSkillConnection objects shared by both endpoints. Duplicate edges,
 * duplicate numbers, unknown neighbours and bad size or colour strings are logged with
 * Debug.LogError, and construction carries on.
 */
using static GveSkillTree;
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
public class GveSkillTreeData
{
	const bool Verbose = true;
	#region Static Data
	/// <summary>
	/// NotSet comes first, so it is the default value (0); a GveSkillInfo whose colour string fails
	/// to parse keeps it.
	/// </summary>
	public enum GveSkillColor
	{
		NotSet,
		Red,
		Green,
		Blue,
	}

	/// <summary>
	/// As with the colour enum, NotSet is the zero default and marks a size string that failed to
	/// parse.
	/// </summary>
	public enum GveSkillSize
	{
		NotSet,
		S,
		M,
		L,
	}

	/// <summary>
	/// A flat list of undirected edges read two values at a time: entries i and i+1 are one edge
	/// between two skill numbers. Because the constructor reads SkillGraph[i + 1] for every even i,
	/// the count must stay even, or the last read goes out of range. For example, the first four
	/// pairs give skill 63 an adjacency list that begins [1, 11, 28, 47]. Each of those skills also
	/// gets 63 back in its own list.
	/// </summary>
	public static readonly ReadOnlyCollection<int> SkillGraph = new List<int>()
	{
		63,1, 63,11, 63,28, 63,47, 1,2, 2,3, 3,4, 4,5, 5,6, 6,7, 7,8, 8,9, 9,10, 10,54, 54,55, 55,167, 167,230, 230,162, 162,160, 160,229, 229,166, 
		166,161, 161,168, 168,159, 159,163, 163,164, 164,171, 171,169, 169,170, 229,152, 152,165, 165,189, 189,153, 153,242, 11,12, 12,13, 13,14, 
		14,15, 15,16, 16,17, 17,18, 18,19, 19,20, 20,62, 62,61, 61,60, 60,59, 59,58, 58,56, 56,57, 20,21, 21,22, 22,65, 65,64, 64,81, 81,77, 77,68, 
		68,73, 73,76, 76,67, 67,89, 89,98, 98,86, 86,84, 84,97, 97,82, 82,69, 69,72, 72,71, 71,87, 87,66, 22,23, 23,24, 24,294, 16,25, 25,26, 26,27, 
		27,80, 80,74, 74,75, 75,88, 88,78, 78,95, 28,34, 34,35, 35,36, 36,37, 37,38, 38,39, 39,40, 40,41, 41,42, 42,43, 43,44, 44,45, 45,140, 140,175, 
		175,177, 177,116, 116,104, 104,102, 102,121, 121,139, 139,124, 124,120, 120,115, 115,111, 111,103, 103,119, 119,247, 247,256, 256,208, 208,292, 
		292,254, 254,259, 259,293, 293,235, 235,240, 240,131, 131,216, 216,219, 219,217, 217,134, 134,245, 245,127, 127,91, 235,223, 223,282, 282,253, 253,246, 
		246,284, 284,248, 248,285, 223,199, 199,224, 224,203, 203,212, 212,218, 218,276, 276,198, 198,221, 221,201, 201,237, 237,202, 202,220, 220,200, 200,280, 
		280,238, 238,204, 204,279, 279,209, 209,270, 270,272, 272,239, 239,290, 200,206, 206,273, 273,207, 207,211, 211,135, 135,277, 277,278, 278,205, 205,283, 
		283,274, 274,287, 287,234, 234,255, 255,247, 278,275, 275,214, 214,210, 210,289, 289,288, 288,291, 291,257, 257,215, 215,213, 91,79, 79,14, 91,94, 94,26, 
		120,101, 101,117, 117,109, 109,184, 184,182, 182,179, 179,180, 180,118, 118,183, 183,178, 178,122, 122,37, 28,29, 29,30, 30,31, 31,32, 32,33, 33,46, 46,45, 
		33,149, 149,154, 154,242, 242,150, 150,158, 158,186, 186,187, 187,228, 228,173, 173,188, 188,155, 155,185, 185,157, 157,190, 190,156, 156,193, 193,172, 172,151, 
		187,192, 192,262, 262,174, 174,197, 197,104, 104,106, 106,105, 105,147, 147,112, 112,281, 281,113, 113,176, 176,286, 286,191, 191,114, 114,196, 196,123, 123,194, 
		194,181, 181,261, 261,195, 112,138, 138,252, 252,260, 260,130, 130,143, 143,258, 258,137, 137,107, 107,141, 141,110, 110,142, 142,108, 130,146, 146,129, 129,148, 
		148,128, 128,144, 144,265, 265,145, 145,126, 126,264, 264,268, 268,249, 249,269, 269,266, 266,251, 251,250, 250,263, 263,125, 125,271, 271,267, 267,247, 47,48, 
		48,49, 49,50, 50,51, 51,52, 52,53, 53,10, 4,62, 57,99, 99,83, 83,70, 70,100, 100,90, 90,93, 93,96, 96,92, 92,85, 85,132, 132,241, 241,236, 236,136, 136,227, 
		90,133, 133,244, 244,222, 222,226, 226,231, 231,233, 233,243, 243,232, 232,225
	}.AsReadOnly();

	/// <summary>
	/// One static record per skill number, built from strings, with a free-text note kept as
	/// Comment.
	/// </summary>
	public class GveSkillInfo
	{
		/// <summary>
		/// Maps the size strings used in RawSkillInfo to the enum. The default string comparer is
		/// case-sensitive, so "s" does not match; no string maps to NotSet.
		/// </summary>
		public static readonly Dictionary<string, GveSkillSize> ParseSkillSize = new Dictionary<string, GveSkillSize>()
		{
			{"S", GveSkillSize.S},
			{"M", GveSkillSize.M},
			{"L", GveSkillSize.L},
		};

		/// <summary>
		/// Colour strings must match "Red", "Green" or "Blue" exactly, in case too.
		/// </summary>
		public static readonly Dictionary<string, GveSkillColor> ParseSkillColor = new Dictionary<string, GveSkillColor>()
		{
			{"Red", GveSkillColor.Red},
			{"Green", GveSkillColor.Green},
			{"Blue", GveSkillColor.Blue},
		};

		/// <summary>
		/// Maps state names to GveSkillState, which is declared at the end of this class; NotSet
		/// has no string form here.
		/// </summary>
		public static readonly Dictionary<string, GveSkillState> ParseSkillState = new Dictionary<string, GveSkillState>()
		{
			{"Disabled", GveSkillState.Disabled},
			{"Available", GveSkillState.Available},
			{"Acquired", GveSkillState.Acquired},
		};

		public readonly int SkillNumber;
		public readonly GveSkillSize Size;
		public readonly GveSkillColor Color;
		public readonly string Comment;

		/// <summary>
		/// Size is parsed before colour inside one try block. If the size lookup throws, the colour
		/// lookup never runs and both fields stay NotSet. If only the colour fails, Size is set and
		/// Color stays NotSet. A null string would raise ArgumentNullException from the dictionary,
		/// which this catch does not handle.
		/// </summary>
		public GveSkillInfo(int SkillNumber, string strSize, string strColor, string comment)
		{
			this.SkillNumber = SkillNumber;
			this.Comment = comment;

			try
			{
				this.Size = ParseSkillSize[strSize];
				this.Color = ParseSkillColor[strColor];
			}
			catch (KeyNotFoundException)
			{
				// The failure is only logged, so the object is still built and added to
				// RawSkillInfo with NotSet fields.
				Debug.LogError("GveSkillInfo bad size or color: " + strSize + ", " + strColor);
			}
		}
	}

	/// <summary>
	/// Per-number records written in number order. The integer passed first is the skill number,
	/// not a position in the list, so a lookup by number has to match on SkillNumber rather than
	/// index into the list.
	/// </summary>
	public static readonly ReadOnlyCollection<GveSkillInfo> RawSkillInfo = new List<GveSkillInfo>()
	{
		new GveSkillInfo(1, "S", "Red", "spell damage"),
		new GveSkillInfo(2, "S", "Red", "spell damage"),
		new GveSkillInfo(3, "S", "Red", "spell damage"),
		new GveSkillInfo(4, "M", "Red", "spell damage"),
		new GveSkillInfo(5, "S", "Green", "cast time"),
		new GveSkillInfo(6, "S", "Green", "cast time"),
		new GveSkillInfo(7, "S", "Green", "cast time"),
		new GveSkillInfo(8, "S", "Green", "cast time"),
		new GveSkillInfo(9, "S", "Green", "cast time"),
		new GveSkillInfo(10, "M", "Blue", "HP Regen - possibly also cast time as it completes that section also"),
		new GveSkillInfo(11, "S", "Blue", "Health"),
		new GveSkillInfo(12, "S", "Blue", "Health"),
		new GveSkillInfo(13, "M", "Blue", "Health"),
		new GveSkillInfo(14, "S", "Blue", "Health Regen"),
		new GveSkillInfo(15, "S", "Green", "Cooldowns"),
		new GveSkillInfo(16, "S", "Green", "Cooldowns"),
		new GveSkillInfo(17, "S", "Green", "Cooldowns"),
		new GveSkillInfo(18, "M", "Green", "Cooldowns"),
		new GveSkillInfo(19, "S", "Green", "Cast speed"),
		new GveSkillInfo(20, "S", "Green", "Cast speed"),
		new GveSkillInfo(21, "S", "Blue", "Health"),
		new GveSkillInfo(22, "S", "Blue", "Health"),
		new GveSkillInfo(23, "S", "Green", "Range"),
		new GveSkillInfo(24, "S", "Green", "Range"),
		new GveSkillInfo(25, "S", "Green", "Cooldowns - maybe this direction should be physical?"),
		new GveSkillInfo(26, "M", "Green", "Cooldowns - maybe this direction should be physical?"),
		new GveSkillInfo(27, "S", "Green", "Durations"),
		new GveSkillInfo(28, "S", "Red", "Melee damage"),
		new GveSkillInfo(29, "S", "Red", "Melee damage"),
		new GveSkillInfo(30, "M", "Red", "Melee damage"),
		new GveSkillInfo(31, "S", "Blue", "Magic resist"),
		new GveSkillInfo(32, "S", "Blue", "Magic resist"),
		new GveSkillInfo(33, "S", "Blue", "Magic resist"),
		new GveSkillInfo(34, "S", "Red", "Melee damage"),
		new GveSkillInfo(35, "M", "Red", "Melee damage"),
		new GveSkillInfo(36, "S", "Blue", "Armor"),
		new GveSkillInfo(37, "S", "Blue", "Armor"),
		new GveSkillInfo(38, "S", "Blue", "Armor"),
		new GveSkillInfo(39, "S", "Blue", "Armor"),
		new GveSkillInfo(40, "M", "Blue", "Armor"),
		new GveSkillInfo(41, "S", "Blue", "HP Regen"),
		new GveSkillInfo(42, "S", "Blue", "HP Regen"),
		new GveSkillInfo(43, "S", "Blue", "HP Regen"),
		new GveSkillInfo(44, "S", "Blue", "HP Regen"),
		new GveSkillInfo(45, "M", "Blue", "HP Regen"),
		new GveSkillInfo(46, "S", "Blue", "Magic resist"),
		new GveSkillInfo(47, "S", "Blue", "speed"),
		new GveSkillInfo(48, "S", "Blue", "speed"),
		new GveSkillInfo(49, "M", "Blue", "speed"),
		new GveSkillInfo(50, "S", "Blue", "HP Regen"),
		new GveSkillInfo(51, "S", "Blue", "HP Regen"),
		new GveSkillInfo(52, "S", "Blue", "HP Regen"),
		new GveSkillInfo(53, "S", "Blue", "HP Regen"),
		new GveSkillInfo(54, "S", "Green", "Cooldown"),
		new GveSkillInfo(55, "S", "Green", "Cooldown"),
		new GveSkillInfo(56, "S", "Green", "Cooldown spell only (sniper zone)"),
		new GveSkillInfo(57, "S", "Green", "Cooldown spell only (sniper zone)"),
		new GveSkillInfo(58, "M", "Green", "Cooldown spell only (sniper zone)"),
		new GveSkillInfo(59, "S", "Green", "Cooldown spell only (sniper zone)"),
		new GveSkillInfo(60, "S", "Green", "Cast speed"),
		new GveSkillInfo(61, "S", "Green", "Cast speed"),
		new GveSkillInfo(62, "S", "Green", "Cast speed"),
		new GveSkillInfo(63, "L", "Blue", "Start -- HP and spell/physical damage"),
		new GveSkillInfo(64, "S", "Blue", "Health"),
		new GveSkillInfo(65, "S", "Blue", "Health"),
		new GveSkillInfo(66, "L", "Red", "7 Spell/Blast damage"),
		new GveSkillInfo(67, "S", "Red", "Spell damage"),
		new GveSkillInfo(68, "S", "Red", "Spell damage"),
		new GveSkillInfo(69, "S", "Red", "Blast damage"),
		new GveSkillInfo(70, "S", "Red", "Spell damage"),
		new GveSkillInfo(71, "S", "Red", "Blast damage"),
		new GveSkillInfo(72, "S", "Red", "Blast damage"),
		new GveSkillInfo(73, "S", "Red", "Spell damage"),
		new GveSkillInfo(74, "S", "Green", "Durations"),
		new GveSkillInfo(75, "S", "Green", "Durations"),
		new GveSkillInfo(76, "S", "Red", "Spell damage"),
		new GveSkillInfo(77, "S", "Red", "Spell damage"),
		new GveSkillInfo(78, "S", "Green", "Durations"),
		new GveSkillInfo(79, "S", "Blue", "Health regen"),
		new GveSkillInfo(80, "S", "Green", "Durations"),
		new GveSkillInfo(81, "M", "Blue", "Health"),
		new GveSkillInfo(82, "S", "Red", "Blast damage"),
		new GveSkillInfo(83, "S", "Red", "Spell damage"),
		new GveSkillInfo(84, "S", "Red", "Blast damage"),
		new GveSkillInfo(85, "S", "Red", "Projectile damage"),
		new GveSkillInfo(86, "S", "Red", "Blast damage"),
		new GveSkillInfo(87, "S", "Red", "Blast damage"),
		new GveSkillInfo(88, "S", "Green", "Durations"),
		new GveSkillInfo(89, "S", "Red", "Spell damage"),
		new GveSkillInfo(90, "M", "Red", "Spell damage"),
		new GveSkillInfo(91, "S", "Blue", "Health regen"),
		new GveSkillInfo(92, "S", "Red", "Projectile damage"),
		new GveSkillInfo(93, "S", "Red", "Projectile damage"),
		new GveSkillInfo(94, "S", "Blue", "Health regen"),
		new GveSkillInfo(95, "M", "Green", "Durations"),
		new GveSkillInfo(96, "S", "Red", "Projectile damage"),
		new GveSkillInfo(97, "S", "Red", "Blast damage"),
		new GveSkillInfo(98, "M", "Red", "Spell damage"),
		new GveSkillInfo(99, "S", "Green", "Cooldowns"),
		new GveSkillInfo(100, "S", "Red", "Spell damage"),
		new GveSkillInfo(101, "S", "Red", "Melee damage"),
		new GveSkillInfo(102, "S", "Red", "Melee damage"),
		new GveSkillInfo(103, "S", "Red", "Melee damage"),
		new GveSkillInfo(104, "M", "Blue", "Health"),
		new GveSkillInfo(105, "S", "Green", "Attack/cast speed"),
		new GveSkillInfo(106, "S", "Green", "Attack/cast speed"),
		new GveSkillInfo(107, "S", "Red", "Attack speed"),
		new GveSkillInfo(108, "L", "Red", "#4 Attack speed"),
		new GveSkillInfo(109, "S", "Red", "Melee damage"),
		new GveSkillInfo(110, "S", "Red", "Attack speed"),
		new GveSkillInfo(111, "S", "Red", "Melee damage"),
		new GveSkillInfo(112, "S", "Green", "Attack/cast speed"),
		new GveSkillInfo(113, "S", "Red", "Spell damage"),
		new GveSkillInfo(114, "S", "Green", "Durations"),
		new GveSkillInfo(115, "S", "Red", "Melee damage"),
		new GveSkillInfo(116, "S", "Blue", "Health"),
		new GveSkillInfo(117, "M", "Red", "Melee damage"),
		new GveSkillInfo(118, "S", "Blue", "Life leech"),
		new GveSkillInfo(119, "S", "Red", "Melee damage"),
		new GveSkillInfo(120, "S", "Red", "Melee damage"),
		new GveSkillInfo(121, "S", "Red", "Melee damage"),
		new GveSkillInfo(122, "S", "Blue", "Armor"),
		new GveSkillInfo(123, "S", "Green", "Durations"),
		new GveSkillInfo(124, "S", "Red", "Melee damage"),
		new GveSkillInfo(125, "S", "Green", "Physical cooldowns"),
		new GveSkillInfo(126, "S", "Red", "Crit hit odds"),
		new GveSkillInfo(127, "S", "Blue", "Health regen"),
		new GveSkillInfo(128, "S", "Red", "Stun odds with basic attack"),
		new GveSkillInfo(129, "S", "Red", "Stun odds with basic attack"),
		new GveSkillInfo(130, "M", "Red", "Melee damage"),
		new GveSkillInfo(131, "S", "Blue", "Armor"),
		new GveSkillInfo(132, "S", "Red", "Projectile damage"),
		new GveSkillInfo(133, "S", "Red", "Continuous damage"),
		new GveSkillInfo(134, "S", "Blue", "Armor"),
		new GveSkillInfo(135, "S", "Green", "Durations"),
		new GveSkillInfo(136, "S", "Red", "Projectile damage"),
		new GveSkillInfo(137, "S", "Red", "Attack speed"),
		new GveSkillInfo(138, "S", "Red", "Melee damage"),
		new GveSkillInfo(139, "S", "Red", "Melee damage"),
		new GveSkillInfo(140, "S", "Blue", "Health"),
		new GveSkillInfo(141, "S", "Red", "Attack speed"),
		new GveSkillInfo(142, "S", "Red", "Attack speed"),
		new GveSkillInfo(143, "S", "Red", "Attack speed"),
		new GveSkillInfo(144, "S", "Red", "Stun odds with basic attack"),
		new GveSkillInfo(145, "S", "Red", "Crit hit odds"),
		new GveSkillInfo(146, "S", "Red", "Stun odds with basic attack"),
		new GveSkillInfo(147, "S", "Green", "Attack/cast speed"),
		new GveSkillInfo(148, "S", "Red", "Stun odds with basic attack"),
		new GveSkillInfo(149, "S", "Blue", "Magic resist"),
		new GveSkillInfo(150, "S", "Green", "Cooldowns"),
		new GveSkillInfo(151, "L", "Green", "#2 Movement cooldowns"),
		new GveSkillInfo(152, "S", "Blue", "Speed"),
		new GveSkillInfo(153, "S", "Blue", "Speed"),
		new GveSkillInfo(154, "M", "Blue", "Magic resist"),
		new GveSkillInfo(155, "S", "Green", "Movement cooldowns"),
		new GveSkillInfo(156, "S", "Green", "Movement cooldowns"),
		new GveSkillInfo(157, "S", "Green", "Movement cooldowns"),
		new GveSkillInfo(158, "S", "Green", "Cooldowns"),
		new GveSkillInfo(159, "S", "Blue", "Magic resist"),
		new GveSkillInfo(160, "S", "Green", "Cooldowns"),
		new GveSkillInfo(161, "S", "Blue", "Magic resist"),
		new GveSkillInfo(162, "S", "Green", "Cooldowns"),
		new GveSkillInfo(163, "S", "Blue", "Self buff duration"),
		new GveSkillInfo(164, "S", "Blue", "Self buff duration"),
		new GveSkillInfo(165, "S", "Blue", "Speed"),
		new GveSkillInfo(166, "S", "Blue", "Magic resist"),
		new GveSkillInfo(167, "S", "Green", "Cooldowns"),
		new GveSkillInfo(168, "S", "Blue", "Magic resist"),
		new GveSkillInfo(169, "S", "Blue", "Self buff duration"),
		new GveSkillInfo(170, "L", "Blue", "#1 Self buff duration"),
		new GveSkillInfo(171, "S", "Blue", "Self buff duration"),
		new GveSkillInfo(172, "S", "Green", "Movement cooldowns"),
		new GveSkillInfo(173, "M", "Green", "Cooldowns"),
		new GveSkillInfo(174, "S", "Green", "Cooldowns"),
		new GveSkillInfo(175, "S", "Blue", "Health"),
		new GveSkillInfo(176, "M", "Red", "Spell damage"),
		new GveSkillInfo(177, "S", "Blue", "Health"),
		new GveSkillInfo(178, "S", "Blue", "Armor"),
		new GveSkillInfo(179, "S", "Blue", "Life leech"),
		new GveSkillInfo(180, "S", "Blue", "Life leech"),
		new GveSkillInfo(181, "S", "Green", "Durations"),
		new GveSkillInfo(182, "S", "Blue", "Life leech"),
		new GveSkillInfo(183, "M", "Blue", "Armor"),
		new GveSkillInfo(184, "S", "Blue", "Life leech"),
		new GveSkillInfo(185, "S", "Green", "Movement cooldowns"),
		new GveSkillInfo(186, "S", "Green", "Cooldowns"),
		new GveSkillInfo(187, "S", "Green", "Cooldowns"),
		new GveSkillInfo(188, "S", "Green", "Movement cooldowns"),
		new GveSkillInfo(189, "S", "Blue", "Speed"),
		new GveSkillInfo(190, "S", "Green", "Movement cooldowns"),
		new GveSkillInfo(191, "S", "Green", "Durations"),
		new GveSkillInfo(192, "S", "Green", "Cooldowns"),
		new GveSkillInfo(193, "S", "Green", "Movement cooldowns"),
		new GveSkillInfo(194, "S", "Green", "Durations"),
		new GveSkillInfo(195, "L", "Green", "#3 Durations"),
		new GveSkillInfo(196, "S", "Green", "Durations"),
		new GveSkillInfo(197, "S", "Green", "Cooldowns"),
		new GveSkillInfo(198, "S", "Green", "Cooldowns"),
		new GveSkillInfo(199, "S", "Blue", "Magic Resist"),
		new GveSkillInfo(200, "M", "Green", "Cooldowns"),
		new GveSkillInfo(201, "S", "Green", "Cooldowns"),
		new GveSkillInfo(202, "S", "Green", "Cooldowns"),
		new GveSkillInfo(203, "S", "Blue", "Magic Resist"),
		new GveSkillInfo(204, "S", "Green", "Buff duration"),
		new GveSkillInfo(205, "S", "Red", "Stun duration"),
		new GveSkillInfo(206, "S", "Green", "Durations"),
		new GveSkillInfo(207, "S", "Green", "Durations"),
		new GveSkillInfo(208, "S", "Blue", "Health"),
		new GveSkillInfo(209, "S", "Green", "Buff cooldowns"),
		new GveSkillInfo(210, "S", "Red", "Attack speed"),
		new GveSkillInfo(211, "S", "Green", "Durations"),
		new GveSkillInfo(212, "S", "Blue", "Magic Resist"),
		new GveSkillInfo(213, "L", "Red", "#5 Attack speed"),
		new GveSkillInfo(214, "S", "Red", "Attack speed"),
		new GveSkillInfo(215, "S", "Red", "Attack speed"),
		new GveSkillInfo(216, "S", "Blue", "Armor"),
		new GveSkillInfo(217, "S", "Blue", "Armor"),
		new GveSkillInfo(218, "S", "Blue", "Magic resist"),
		new GveSkillInfo(219, "S", "Blue", "Armor"),
		new GveSkillInfo(220, "S", "Green", "Cooldowns"),
		new GveSkillInfo(221, "S", "Green", "Cooldowns"),
		new GveSkillInfo(222, "S", "Red", "Continuous damage"),
		new GveSkillInfo(223, "S", "Blue", "Magic resist"),
		new GveSkillInfo(224, "S", "Blue", "Magic resist"),
		new GveSkillInfo(225, "L", "Red", "#9 Continuous damage"),
		new GveSkillInfo(226, "S", "Red", "Continuous damage"),
		new GveSkillInfo(227, "L", "Red", "#8 Projectile damage"),
		new GveSkillInfo(228, "S", "Green", "Cooldowns"),
		new GveSkillInfo(229, "M", "Blue", "Speed"),
		new GveSkillInfo(230, "S", "Green", "Cooldowns"),
		new GveSkillInfo(231, "S", "Red", "Continuous damage"),
		new GveSkillInfo(232, "S", "Red", "Continuous damage"),
		new GveSkillInfo(233, "S", "Red", "Continuous damage"),
		new GveSkillInfo(234, "S", "Red", "Stun duration"),
		new GveSkillInfo(235, "M", "Blue", "Armor"),
		new GveSkillInfo(236, "S", "Red", "Projectile damage"),
		new GveSkillInfo(237, "S", "Green", "Cooldowns"),
		new GveSkillInfo(238, "S", "Green", "Buff duration"),
		new GveSkillInfo(239, "S", "Green", "Buff cooldowns"),
		new GveSkillInfo(240, "S", "Blue", "Armor"),
		new GveSkillInfo(241, "S", "Red", "Projectile damage"),
		new GveSkillInfo(242, "S", "Blue", "Speed"),
		new GveSkillInfo(243, "S", "Red", "Continuous damage"),
		new GveSkillInfo(244, "S", "Red", "Continuous damage"),
		new GveSkillInfo(245, "M", "Blue", "Health regen"),
		new GveSkillInfo(246, "S", "Blue", "Block"),
		new GveSkillInfo(247, "M", "Blue", "Health"),
		new GveSkillInfo(248, "S", "Blue", "Block"),
		new GveSkillInfo(249, "S", "Red", "Crit hit odds"),
		new GveSkillInfo(250, "S", "Red", "Crit hit odds"),
		new GveSkillInfo(251, "S", "Red", "Crit hit odds"),
		new GveSkillInfo(252, "S", "Red", "Melee damage"),
		new GveSkillInfo(253, "S", "Blue", "Block"),
		new GveSkillInfo(254, "S", "Blue", "Health"),
		new GveSkillInfo(255, "S", "Red", "Stun duration"),
		new GveSkillInfo(256, "S", "Blue", "Health"),
		new GveSkillInfo(257, "S", "Red", "Attack speed"),
		new GveSkillInfo(258, "S", "Red", "Attack speed"),
		new GveSkillInfo(259, "S", "Blue", "Health"),
		new GveSkillInfo(260, "S", "Red", "Melee damage"),
		new GveSkillInfo(261, "S", "Green", "Durations"),
		new GveSkillInfo(262, "S", "Green", "Cooldowns"),
		new GveSkillInfo(263, "S", "Green", "Physical cooldowns"),
		new GveSkillInfo(264, "S", "Red", "Crit hit odds"),
		new GveSkillInfo(265, "M", "Red", "Stun odds with basic attack"),
		new GveSkillInfo(266, "M", "Red", "Critical damage"),
		new GveSkillInfo(267, "S", "Green", "Physical cooldowns"),
		new GveSkillInfo(268, "S", "Red", "Crit hit odds"),
		new GveSkillInfo(269, "S", "Red", "Crit hit odds"),
		new GveSkillInfo(270, "S", "Green", "Buff duration"),
		new GveSkillInfo(271, "S", "Green", "Physical cooldowns"),
		new GveSkillInfo(272, "S", "Green", "Buff duration"),
		new GveSkillInfo(273, "S", "Green", "Durations"),
		new GveSkillInfo(274, "S", "Red", "Stun duration"),
		new GveSkillInfo(275, "S", "Red", "Attack speed"),
		new GveSkillInfo(276, "M", "Blue", "Magic resist"),
		new GveSkillInfo(277, "S", "Green", "Durations"),
		new GveSkillInfo(278, "M", "Green", "Durations"),
		new GveSkillInfo(279, "S", "Green", "Buff cooldowns"),
		new GveSkillInfo(280, "S", "Green", "Buff duration"),
		new GveSkillInfo(281, "S", "Red", "Spell damage"),
		new GveSkillInfo(282, "S", "Blue", "Block"),
		new GveSkillInfo(283, "S", "Red", "Stun duration"),
		new GveSkillInfo(284, "S", "Blue", "Block"),
		new GveSkillInfo(285, "M", "Blue", "Block"),
		new GveSkillInfo(286, "S", "Green", "Durations"),
		new GveSkillInfo(287, "S", "Red", "Stun duration"),
		new GveSkillInfo(288, "S", "Red", "Attack speed"),
		new GveSkillInfo(289, "S", "Red", "Attack speed"),
		new GveSkillInfo(290, "L", "Green", "#6 Buff cooldowns"),
		new GveSkillInfo(291, "S", "Red", "Attack speed"),
		new GveSkillInfo(292, "S", "Blue", "Health"),
		new GveSkillInfo(293, "S", "Blue", "Health"),
		new GveSkillInfo(294, "M", "Red", "Range for basic attacks/spells"),
	}.AsReadOnly();
	#endregion
	#region Instance Data
	/// <summary>
	/// Number-level adjacency built from SkillGraph. Each key lists every skill number it shares an
	/// edge with, in both directions, with no repeats.
	/// </summary>
	readonly Dictionary<int, List<int>> RawGraphBySkillNumber = new Dictionary<int, List<int>>();

	/// <summary>
	/// For each skill number, every GveSkillConnection touching that skill. A connection is added
	/// under both of its endpoints, so one edge shows up in two lists.
	/// </summary>
	readonly Dictionary<int, List<GveSkillConnection>> GraphBySkillNumber = new Dictionary<int, List<GveSkillConnection>>();

	/// <summary>
	/// Filled from the scene children. When two children report the same number, the later one wins
	/// here, though both stay in AllSkills.
	/// </summary>
	Dictionary<int, GveSkill> skillsByNumber;

	/// <summary>
	/// Every skill built from the children, in the Transform's child order, duplicates included.
	/// </summary>
	public ReadOnlyCollection<GveSkill> AllSkills { get; private set; }

	/// <summary>
	/// Component-wise minimum of the skill world positions. It stays at positive infinity on every
	/// axis if there are no children.
	/// </summary>
	public Vector3 SkillsBoundsMin { get; private set; }

	/// <summary>
	/// Component-wise maximum of the same positions. It stays at negative infinity when there are
	/// no children.
	/// </summary>
	public Vector3 SkillsBoundsMax { get; private set; }

	/// <summary>
	/// Each distinct connection object once, in creation order.
	/// </summary>
	public ReadOnlyCollection<GveSkillConnection> AllConnections { get; private set; }
	#endregion

	/// <summary>
	/// Works in three passes that must run in order. Pass one builds the raw graph. Pass two builds
	/// and indexes every skill. Pass three creates connections, which needs both ends of each edge
	/// already in skillsByNumber.
	/// </summary>
	public GveSkillTreeData(Transform skillsPlaced)
	{
		// Make graph array
		for (int i = 0; i < SkillGraph.Count; i += 2)
		{
			// Each pair is stored in both directions so that either endpoint can list the other. A
			// pair repeated in SkillGraph, in either order, is logged as a duplicate and stored
			// once.
			AddRawConnectionToDictionary(SkillGraph[i], SkillGraph[i + 1]);
			AddRawConnectionToDictionary(SkillGraph[i + 1], SkillGraph[i]);
		}

		this.skillsByNumber = new Dictionary<int, GveSkill>();
		Debug.Log("GvE found " + skillsPlaced.name);
		List<GveSkill> allSkillsOut = new List<GveSkill>();
		// Starting at opposite infinities lets the first Vector3.Min and Vector3.Max calls take
		// the first position as is.
		Vector3 minBounds = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
		Vector3 maxBounds = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
		// Make skills
		foreach (Transform skillTransform in skillsPlaced)
		{
			// Iterating a Unity Transform yields only its direct children, so each immediate child
			// becomes one skill, with its number taken from the child.
			GveSkill skill = new GveSkill(skillTransform);
			allSkillsOut.Add(skill);
			// A duplicate number is reported but not skipped. The skill is still added to
			// AllSkills and replaces the earlier entry in skillsByNumber.
			if (this.skillsByNumber.ContainsKey(skill.SkillNumber))
			{
				Debug.LogError("GvE >1 skill " + skill.SkillNumber);
			}

			skillsByNumber[skill.SkillNumber] = skill;

			// Bounds use world positions, and each axis is compared on its own. For example,
			// positions (1,5,0) and (3,2,0) give a min of (1,2,0) and a max of (3,5,0).
			minBounds = Vector3.Min(minBounds, skill.SkillTransform.position);
			maxBounds = Vector3.Max(maxBounds, skill.SkillTransform.position);
		}

		this.AllSkills = allSkillsOut.AsReadOnly();
		this.SkillsBoundsMin = minBounds;
		this.SkillsBoundsMax = maxBounds;

		List<GveSkillConnection> allConnections = new List<GveSkillConnection>();
		// Make connections
		foreach (GveSkill skill in this.AllSkills)
		{
			// The try surrounds the whole neighbour loop. GetSkillByNumber throws
			// KeyNotFoundException when the graph names a number that no child supplied.
			try
			{
				List<GveSkillConnection> connections = new List<GveSkillConnection>();
				// A skill whose number has no edges in SkillGraph gets an empty list here, and the
				// lookup logs an error.
				foreach (int connectedNumber in GetSkillConnectedNumbers(skill.SkillNumber))
				{
					GveSkill other = GetSkillByNumber(connectedNumber);
					// Each edge is visited twice, once from each end, and the shared connection
					// list lets the second visit reuse the object made on the first.
					connections.Add(GetOrCreateConnection(skill, other, allConnections));
				}

				// Each skill gets one connection per neighbour number, in the order the neighbours
				// were added to the raw graph.
				skill.SetConnections(connections);
			}
			catch (KeyNotFoundException)
			{
				Debug.LogError("GveSkillTreeData " + skill + " graph references missing skill");
				// On a missing neighbour, the skill gets an empty connection list rather than none
				// at all.
				skill.SetConnections(new List<GveSkillConnection>());

			}
		}

		this.AllConnections = allConnections.AsReadOnly();
	}

	/// <summary>
	/// Appends connectedSkill to skillNumber's list, creating the list on first use. A repeat is
	/// logged and dropped, which keeps every adjacency list free of duplicates.
	/// </summary>
	void AddRawConnectionToDictionary(int skillNumber, int connectedSkill)
	{
		if (!RawGraphBySkillNumber.ContainsKey(skillNumber))
		{
			RawGraphBySkillNumber[skillNumber] = new List<int>();
		}

		if (!RawGraphBySkillNumber[skillNumber].Contains(connectedSkill))
		{
			RawGraphBySkillNumber[skillNumber].Add(connectedSkill);
		}
		else
		{
			Debug.LogError("AddConnectionToDictionary duplicate connection " + skillNumber + " " + connectedSkill);
		}
	}

	/// <summary>
	/// Throws KeyNotFoundException for a number no placed child supplied; the constructor relies on
	/// this to detect graph entries with no matching skill.
	/// </summary>
	public GveSkill GetSkillByNumber(int i)
	{
		return skillsByNumber[i];
	}

	/// <summary>
	/// Returns the dictionary's own list, not a copy. A number missing from the graph logs an error
	/// and yields a new empty list.
	/// </summary>
	IEnumerable<int> GetSkillConnectedNumbers(int skillNumber)
	{
		try
		{
			return RawGraphBySkillNumber[skillNumber];
		}
		catch (KeyNotFoundException)
		{
			Debug.LogError("GetSkillConnectedNumbers no graph for " + skillNumber);
			return new List<int>();
		}
	}

	/// <summary>
	/// The lookup goes through the list stored under SkillA's number. AddConnectionToDictionary
	/// fills that list for both endpoints, so a connection made while processing either end is in
	/// it. Whether it is reused then depends on IsConnection. Only a newly created connection is
	/// appended to allConnectionsOut, which keeps that list free of repeats.
	/// </summary>
	GveSkillConnection GetOrCreateConnection(GveSkill SkillA, GveSkill SkillB, List<GveSkillConnection> allConnectionsOut)
	{
		// Check existing connections
		if (GraphBySkillNumber.ContainsKey(SkillA.SkillNumber))
		{
			foreach (GveSkillConnection connection in GraphBySkillNumber[SkillA.SkillNumber])
			{
				if (connection.IsConnection(SkillA, SkillB))
				{
					return connection;
				}
			}
		}

		// Create new connection
		GveSkillConnection newConnection = new GveSkillConnection(SkillA, SkillB);
		// The connection is stored under both endpoints as the connection itself reports them, so
		// a later visit from the other end can find it.
		AddConnectionToDictionary(newConnection.SkillA.SkillNumber, newConnection);
		AddConnectionToDictionary(newConnection.SkillB.SkillNumber, newConnection);
		allConnectionsOut.Add(newConnection);
		return newConnection;
	}

	/// <summary>
	/// Unlike the raw version, this adds without checking for an existing entry. Repeats are
	/// avoided because GetOrCreateConnection searches before creating.
	/// </summary>
	void AddConnectionToDictionary(int skillNumber, GveSkillConnection connection)
	{
		if (!GraphBySkillNumber.ContainsKey(skillNumber))
		{
			GraphBySkillNumber[skillNumber] = new List<GveSkillConnection>();
		}

		GraphBySkillNumber[skillNumber].Add(connection);
	}

	/// <summary>
	/// NotSet is the zero default; the other three values are the ones ParseSkillState can produce.
	/// </summary>
	public enum GveSkillState
	{
		NotSet,

		Disabled,

		Available,

		Acquired,
	}
}
