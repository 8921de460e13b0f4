/*
 * Builds a username-style string from an integer seed. GenerateInternal seeds one System.Random
 * and keeps one or two of three part kinds: name, adjective and year. It then picks one separator
 * and one capitalization style for the whole name and appends the kept parts in random order,
 * passing the word parts through Format. GetName, GetAdjective and GetYear all draw from that same
 * Random instance, so the order of calls fixes which value each draw yields, and adding, removing
 * or reordering any draw changes the name produced for every seed. A final roll of about 10% may
 * cut characters off the front of the result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using UnityEngine;
using Random = System.Random;

namespace Meldarex.Framework.CommonUI {
	/// <summary>
	/// Static and stateless: every call builds its own Random, so separate calls never share or
	/// disturb each other's draws.
	/// </summary>
	public static class LeaderboardsNameGenerator {

		/// <summary>
		/// Pool for the NAME part, picked uniformly by index. Entries that appear more than once,
		/// such as "Jax", are picked more often. The lowercase "mr" and "mrs" only gain capitals
		/// under TITLE or UPPER.
		/// </summary>
		private static readonly string[] NAMES = {
			"Jax", "Jack", "Oliver", "James", "Charlie", "Harris", "Lewis", "Leo", "Noah", "Alfie", "Rory", "Alexander", "Max", "Logan",
			"Lucas", "Harry", "Theo", "Thomas", "Brodie", "Archie", "Jacob", "Finlay", "Finn", "Daniel", "Joshua",
			"Oscar", "Arthur", "Hunter", "Ethan", "Mason", "Harrison", "Freddie", "Ollie", "Adam", "William", "Jaxon",
			"Aaron", "Cameron", "Liam", "George", "Jamie", "Callum", "Matthew", "Muhammad", "Caleb", "Nathan", "Tommy",
			"Carter", "Blake", "Andrew", "Luke", "Jude", "Angus", "Riley", "Luca", "Samuel", "Joseph", "David", "Isaac",
			"Ryan", "Hamish", "Sonny", "Arlo", "Arran", "Cole", "Robert", "Blair", "Dylan", "Louie", "Ruaridh", "Connor",
			"Benjamin", "Kai", "Michael", "Jackson", "Leon", "Cooper", "Louis", "Theodore", "Fraser", "Owen", "Reuben",
			"John", "Carson", "Innes", "Elijah", "Murray", "Grayson", "Aiden", "Aidan", "Cody", "Elliot", "Ben", "Henry",
			"Sam", "Alex", "Ellis", "Gabriel", "Jax", "Callan", "Ruairidh", "Olivia", "Emily", "Isla", "Sophie", "Ella",
			"Ava", "Amelia", "Grace", "Freya", "Charlotte", "Jessica", "Lucy", "Ellie", "Sophia", "Aria", "Lily",
			"Harper", "Mia", "Rosie", "Millie", "Evie", "Eilidh", "Ruby", "Willow", "Anna", "Maisie", "Hannah", "Eva",
			"Chloe", "Mila", "Orla", "Isabella", "Ivy", "Emma", "Georgia", "Poppy", "Robyn", "Daisy", "Zara", "Gracie",
			"Holly", "Skye", "Esme", "Sofia", "Erin", "Hallie", "Molly", "Ayla", "Emilia", "Layla", "Katie", "Sienna",
			"Niamh", "Alice", "Amber", "Bonnie", "Maya", "Zoe", "Ada", "Hollie", "Bella", "Luna", "Thea", "Rose",
			"Abigail", "Summer", "Callie", "Hope", "Lexi", "Iona", "Elsie", "Leah", "Scarlett", "Julia", "Violet", "Myla",
			"Harley", "Eve", "Imogen", "Elizabeth", "Cora", "Florence", "Georgie", "Lilly", "Matilda", "Mirren", "Phoebe",
			"Rowan", "Lola", "Aurora", "Evelyn", "Brooke", "Clara", "Lucie", "Sadie", "Cara", "Darcy", "Nova", "Penelope",
			"Abbie", "Aila", "Ailsa", "Aoife", "Lottie", "Lyla", "Maria", "Lili", "Pardis", "Parisa", "Parsa", "Alireza",
			"Amir", "Sahand", "mr", "mrs"
		};

		/// <summary>
		/// Pool for the ADJECTIVE part, picked uniformly by index, so repeated words weigh more.
		/// Entries are lowercase except a few such as "French" and "Spanish", which LOWER and UPPER
		/// still normalize and TITLE leaves as they are.
		/// </summary>
		private static readonly string[] ADJECTIVES = {
			"abandoned", "able", "absolute", "adorable", "adventurous", "academic", "acceptable", "acclaimed", "accomplished", "accurate",
			"aching", "acidic", "acrobatic", "active", "actual", "adept", "admirable", "admired", "adolescent", "adorable",
			"adored", "advanced", "afraid", "affectionate", "aged", "aggravating", "aggressive", "agile", "agitated", "agonizing",
			"agreeable", "ajar", "alarmed", "alarming", "alert", "alienated", "alive", "all", "altruistic", "amazing",
			"ambitious", "ample", "amused", "amusing", "anchored", "ancient", "angelic", "angry", "anguished", "animated",
			"annual", "another", "antique", "anxious", "any", "apprehensive", "appropriate", "apt", "arctic", "arid",
			"aromatic", "artistic", "ashamed", "assured", "astonishing", "athletic", "attached", "attentive", "attractive", "austere",
			"authentic", "authorized", "automatic", "avaricious", "average", "aware", "awesome", "awful", "awkward", "babyish",
			"bad", "back", "baggy", "bare", "barren", "basic", "beautiful", "belated", "beloved", "beneficial",
			"better", "best", "bewitched", "big", "biodegradable", "bitter", "black", "bland", "blank", "blaring",
			"bleak", "blind", "blissful", "blond", "blue", "blushing", "bogus", "boiling", "bold", "bony",
			"boring", "bossy", "both", "bouncy", "bountiful", "bowed", "brave", "breakable", "brief", "bright",
			"brilliant", "brisk", "broken", "bronze", "brown", "bruised", "bubbly", "bulky", "bumpy", "buoyant",
			"burdensome", "burly", "bustling", "busy", "buttery", "buzzing", "calculating", "calm", "candid", "canine",
			"capital", "carefree", "careful", "careless", "caring", "cautious", "cavernous", "celebrated", "charming", "cheap",
			"cheerful", "cheery", "chief", "chilly", "chubby", "circular", "classic", "clean", "clear", "clever",
			"close", "closed", "cloudy", "clueless", "clumsy", "cluttered", "coarse", "cold", "colorful", "colorless",
			"colossal", "comfortable", "common", "compassionate", "competent", "complete", "complex", "complicated", "composed", "concerned",
			"concrete", "confused", "conscious", "considerate", "constant", "content", "conventional", "cooked", "cool", "cooperative",
			"coordinated", "corny", "corrupt", "costly", "courageous", "courteous", "crafty", "crazy", "creamy", "creative",
			"creepy", "criminal", "crisp", "critical", "crooked", "crowded", "cruel", "crushing", "cuddly", "cultivated",
			"cultured", "cumbersome", "curly", "curvy", "cute", "cylindrical", "damaged", "damp", "dangerous", "dapper",
			"daring", "darling", "dark", "dazzling", "dead", "deadly", "deafening", "dear", "dearest", "decent",
			"decimal", "decisive", "deep", "defenseless", "defensive", "defiant", "deficient", "definite", "definitive", "delayed",
			"delectable", "delicious", "delightful", "delirious", "demanding", "dense", "dental", "dependable", "dependent", "descriptive",
			"deserted", "detailed", "determined", "devoted", "different", "difficult", "digital", "diligent", "dim", "dimpled",
			"dimwitted", "direct", "disastrous", "discrete", "disfigured", "disgusting", "disloyal", "dismal", "distant", "downright",
			"dreary", "dirty", "disguised", "dishonest", "dismal", "distant", "distinct", "distorted", "dizzy", "dopey",
			"doting", "double", "downright", "drab", "drafty", "dramatic", "dreary", "droopy", "dry", "dual",
			"dull", "dutiful", "each", "eager", "earnest", "early", "easy", "ecstatic", "edible", "educated",
			"elaborate", "elastic", "elated", "elderly", "electric", "elegant", "elementary", "elliptical", "embarrassed", "embellished",
			"eminent", "emotional", "empty", "enchanted", "enchanting", "energetic", "enlightened", "enormous", "enraged", "entire",
			"envious", "equal", "equatorial", "essential", "esteemed", "ethical", "euphoric", "even", "evergreen", "everlasting",
			"every", "evil", "exalted", "excellent", "exemplary", "exhausted", "excitable", "excited", "exciting", "exotic",
			"expensive", "experienced", "expert", "extraneous", "extroverted", "fabulous", "failing", "faint", "fair", "faithful",
			"fake", "false", "familiar", "famous", "fancy", "fantastic", "far", "faraway", "fast", "fat",
			"fatal", "fatherly", "favorable", "favorite", "fearful", "fearless", "feisty", "feline", "female", "feminine",
			"few", "fickle", "filthy", "fine", "finished", "firm", "first", "firsthand", "fitting", "fixed",
			"flaky", "flamboyant", "flashy", "flat", "flawed", "flawless", "flickering", "flimsy", "flippant", "flowery",
			"fluffy", "fluid", "flustered", "focused", "fond", "foolhardy", "foolish", "forceful", "forked", "formal",
			"forsaken", "forthright", "fortunate", "fragrant", "frail", "frank", "frayed", "free", "French", "fresh",
			"frequent", "friendly", "frightened", "frightening", "frigid", "frilly", "frizzy", "frivolous", "front", "frosty",
			"frozen", "frugal", "fruitful", "full", "fumbling", "functional", "funny", "fussy", "fuzzy", "gargantuan",
			"gaseous", "general", "generous", "gentle", "genuine", "giant", "giddy", "gigantic", "gifted", "giving",
			"glamorous", "glaring", "glass", "gleaming", "gleeful", "glistening", "glittering", "gloomy", "glorious", "glossy",
			"glum", "golden", "good", "gorgeous", "graceful", "gracious", "grand", "grandiose", "granular", "grateful",
			"grave", "gray", "great", "greedy", "green", "gregarious", "grim", "grimy", "gripping", "grizzled",
			"gross", "grotesque", "grouchy", "grounded", "growing", "growling", "grown", "grubby", "gruesome", "grumpy",
			"guilty", "gullible", "gummy", "hairy", "half", "handmade", "handsome", "handy", "happy", "harmful",
			"harmless", "harmonious", "harsh", "hasty", "hateful", "haunting", "healthy", "heartfelt", "hearty", "heavenly",
			"heavy", "hefty", "helpful", "helpless", "hidden", "hideous", "high", "hilarious", "hoarse", "hollow",
			"homely", "honest", "honorable", "honored", "hopeful", "horrible", "hospitable", "hot", "huge", "humble",
			"humiliating", "humming", "humongous", "hungry", "hurtful", "husky", "icky", "icy", "ideal", "idealistic",
			"identical", "idle", "idiotic", "idolized", "ignorant", "ill", "illegal", "illiterate", "illustrious", "imaginary",
			"imaginative", "immaculate", "immaterial", "immediate", "immense", "impassioned", "impeccable", "impartial", "imperfect", "imperturbable",
			"impish", "impolite", "important", "impossible", "impractical", "impressionable", "impressive", "improbable", "impure", "inborn",
			"incomparable", "incompatible", "incomplete", "inconsequential", "incredible", "indelible", "inexperienced", "indolent", "infamous", "infantile",
			"infatuated", "inferior", "infinite", "informal", "innocent", "insecure", "insidious", "insignificant", "insistent", "instructive",
			"insubstantial", "intelligent", "intent", "intentional", "interesting", "internal", "international", "intrepid", "ironclad", "irresponsible",
			"irritating", "itchy", "jaded", "jagged", "jaunty", "jealous", "jittery", "joint", "jolly", "jovial",
			"joyful", "joyous", "jubilant", "judicious", "juicy", "jumbo", "junior", "jumpy", "juvenile", "kaleidoscopic",
			"keen", "key", "kind", "kindhearted", "kindly", "klutzy", "knobby", "knotty", "knowledgeable", "knowing",
			"known", "kooky", "kosher", "lame", "lanky", "large", "last", "lasting", "late", "lavish",
			"lawful", "lazy", "leading", "lean", "leafy", "left", "legal", "legitimate", "light", "lighthearted",
			"likable", "likely", "limited", "limp", "limping", "linear", "lined", "liquid", "little", "live",
			"lively", "livid", "loathsome", "lone", "lonely", "long", "loose", "lopsided", "lost", "loud",
			"lovable", "lovely", "loving", "low", "loyal", "lucky", "lumbering", "luminous", "lumpy", "lustrous",
			"luxurious", "mad", "magnificent", "majestic", "major", "male", "mammoth", "married", "marvelous", "masculine",
			"massive", "mature", "meager", "mealy", "mean", "measly", "meaty", "medical", "mediocre", "medium",
			"meek", "mellow", "melodic", "memorable", "menacing", "merry", "messy", "metallic", "mild", "milky",
			"mindless", "miniature", "minor", "minty", "miserable", "miserly", "misguided", "misty", "mixed", "modern",
			"modest", "moist", "monstrous", "monthly", "monumental", "moral", "mortified", "motherly", "motionless", "mountainous",
			"muddy", "muffled", "multicolored", "mundane", "murky", "mushy", "musty", "muted", "mysterious", "naive",
			"narrow", "nasty", "natural", "naughty", "nautical", "near", "neat", "necessary", "needy", "negative",
			"neglected", "negligible", "neighboring", "nervous", "new", "next", "nice", "nifty", "nimble", "nippy",
			"nocturnal", "noisy", "nonstop", "normal", "notable", "noted", "noteworthy", "novel", "noxious", "numb",
			"nutritious", "nutty", "obedient", "obese", "oblong", "oily", "oblong", "obvious", "occasional", "odd",
			"oddball", "offbeat", "offensive", "official", "old", "only", "open", "optimal", "optimistic", "opulent",
			"orange", "orderly", "organic", "ornate", "ornery", "ordinary", "original", "other", "our", "outlying",
			"outgoing", "outlandish", "outrageous", "outstanding", "oval", "overcooked", "overdue", "overjoyed", "overlooked", "palatable",
			"pale", "paltry", "parallel", "parched", "partial", "passionate", "past", "pastel", "peaceful", "peppery",
			"perfect", "perfumed", "periodic", "perky", "personal", "pertinent", "pesky", "pessimistic", "petty", "phony",
			"physical", "piercing", "pink", "pitiful", "plain", "plaintive", "plastic", "playful", "pleasant", "pleased",
			"pleasing", "plump", "plush", "polished", "polite", "political", "pointed", "pointless", "poised", "poor",
			"popular", "portly", "posh", "positive", "possible", "potable", "powerful", "powerless", "practical", "precious",
			"present", "prestigious", "pretty", "precious", "previous", "pricey", "prickly", "primary", "prime", "pristine",
			"private", "prize", "probable", "productive", "profitable", "profuse", "proper", "proud", "prudent", "punctual",
			"pungent", "puny", "pure", "purple", "pushy", "putrid", "puzzled", "puzzling", "quaint", "qualified",
			"quarrelsome", "quarterly", "queasy", "querulous", "questionable", "quick", "quiet", "quintessential", "quirky", "quixotic",
			"quizzical", "radiant", "ragged", "rapid", "rare", "rash", "raw", "recent", "reckless", "rectangular",
			"ready", "real", "realistic", "reasonable", "red", "reflecting", "regal", "regular", "reliable", "relieved",
			"remarkable", "remorseful", "remote", "repentant", "required", "respectful", "responsible", "repulsive", "revolving", "rewarding",
			"rich", "rigid", "right", "ringed", "ripe", "roasted", "robust", "rosy", "rotating", "rotten",
			"rough", "round", "rowdy", "royal", "rubbery", "rundown", "ruddy", "rude", "runny", "rural",
			"rusty", "sad", "safe", "salty", "same", "sandy", "sane", "sarcastic", "sardonic", "satisfied",
			"scaly", "scarce", "scared", "scary", "scented", "scholarly", "scientific", "scornful", "scratchy", "scrawny",
			"second", "secondary", "secret", "selfish", "sentimental", "separate", "serene", "serious", "serpentine", "several",
			"severe", "shabby", "shadowy", "shady", "shallow", "shameful", "shameless", "sharp", "shimmering", "shiny",
			"shocked", "shocking", "shoddy", "short", "showy", "shrill", "shy", "sick", "silent", "silky",
			"silly", "silver", "similar", "simple", "simplistic", "sinful", "single", "sizzling", "skeletal", "skinny",
			"sleepy", "slight", "slim", "slimy", "slippery", "slow", "slushy", "small", "smart", "smoggy",
			"smooth", "smug", "snappy", "snarling", "sneaky", "sniveling", "snoopy", "sociable", "soft", "soggy",
			"solid", "somber", "some", "spherical", "sophisticated", "sore", "sorrowful", "soulful", "soupy", "sour",
			"Spanish", "sparkling", "sparse", "specific", "spectacular", "speedy", "spicy", "spiffy", "spirited", "spiteful",
			"splendid", "spotless", "spotted", "spry", "square", "squeaky", "squiggly", "stable", "staid", "stained",
			"stale", "standard", "starchy", "stark", "starry", "steep", "sticky", "stiff", "stingy", "stormy",
			"straight", "strange", "steel", "strict", "strident", "striking", "striped", "strong", "studious", "stunning",
			"stupendous", "stupid", "sturdy", "stylish", "subdued", "submissive", "substantial", "subtle", "suburban", "sudden",
			"sugary", "sunny", "super", "superb", "superficial", "superior", "supportive", "surprised", "suspicious", "svelte",
			"sweaty", "sweet", "sweltering", "swift", "sympathetic", "tall", "talkative", "tame", "tan", "tangible",
			"tart", "tasty", "tattered", "taut", "tedious", "teeming", "tempting", "tender", "tense", "tepid",
			"terrible", "terrific", "testy", "thankful", "that", "these", "thick", "thin", "third", "thirsty",
			"this", "thorough", "thorny", "those", "thoughtful", "threadbare", "thrifty", "thunderous", "tidy", "timely",
			"tinted", "tiny", "tired", "torn", "total", "tough", "traumatic", "treasured", "tremendous", "tragic",
			"trained", "tremendous", "triangular", "tricky", "trifling", "trim", "trivial", "troubled", "true", "trusting",
			"trustworthy", "trusty", "truthful", "tubby", "turbulent", "twin", "ugly", "ultimate", "unacceptable", "unaware",
			"uncomfortable", "uncommon", "unconscious", "understated", "unequaled", "uneven", "unfinished", "unfit", "unfolded", "unfortunate",
			"unhappy", "unhealthy", "uniform", "unimportant", "unique", "united", "unkempt", "unknown", "unlawful", "unlined",
			"unlucky", "unnatural", "unpleasant", "unrealistic", "unripe", "unruly", "unselfish", "unsightly", "unsteady", "unsung",
			"untidy", "untimely", "untried", "untrue", "unused", "unusual", "unwelcome", "unwieldy", "unwilling", "unwitting",
			"unwritten", "upbeat", "upright", "upset", "urban", "usable", "used", "useful", "useless", "utilized",
			"utter", "vacant", "vague", "vain", "valid", "valuable", "vapid", "variable", "vast", "velvety",
			"venerated", "vengeful", "verifiable", "vibrant", "vicious", "victorious", "vigilant", "vigorous", "villainous", "violet",
			"violent", "virtual", "virtuous", "visible", "vital", "vivacious", "vivid", "voluminous", "wan", "warlike",
			"warm", "warmhearted", "warped", "wary", "wasteful", "watchful", "waterlogged", "watery", "wavy", "wealthy",
			"weak", "weary", "webbed", "wee", "weekly", "weepy", "weighty", "weird", "welcome", "which",
			"whimsical", "whirlwind", "whispered", "white", "whole", "whopping", "wicked", "wide", "wide-eyed", "wiggly",
			"wild", "willing", "wilted", "winding", "windy", "winged", "wiry", "wise", "witty", "wobbly",
			"woeful", "wonderful", "wooden", "woozy", "wordy", "worldly", "worn", "worried", "worrisome", "worse",
			"worst", "worthless", "worthwhile", "worthy", "wrathful", "wretched", "writhing", "wrong", "wry", "yawning",
			"yearly", "yellow", "yellowish", "young", "youthful", "yummy", "zany", "zealous", "zesty", "zigzag"
		};

		/// <summary>
		/// Kinds of segment a generated name can contain; GenerateInternal keeps one or two of them
		/// for each name.
		/// </summary>
		private enum NamePart {
			NAME,
			ADJECTIVE,
			YEAR,
		}

		/// <summary>
		/// Public entry point. The seed drives every System.Random draw, so a given seed repeats
		/// the same random choices; the year value still follows the current date.
		/// </summary>
		public static string Generate(int seed) {
			return GenerateInternal(seed);
		}

		/// <summary>
		/// Style that Format applies to name and adjective parts only; year digits pass through
		/// unchanged. It is chosen once per name, so all word parts share it.
		/// </summary>
		enum Capitalization {
			LOWER,
			UPPER,
			TITLE,
		}

		/// <summary>
		/// The steps run in a fixed order: part selection, separator, capitalization, appending,
		/// then optional shortening. Each step takes draws from the same Random, so moving a step
		/// changes the output for every seed.
		/// </summary>
		private static string GenerateInternal(int seed) {
			// parts and weights are parallel lists: weights[k] belongs to parts[k]. Every removal
			// below drops the same index from both, which keeps them aligned.
			List<NamePart> parts = new List<NamePart>{ NamePart.NAME, NamePart.ADJECTIVE, NamePart.YEAR };
			List<float> weights = new List<float>{ 1f, 2f, 2f };

			// Seeded System.Random; two calls with the same seed see the same sequence of draws.
			Random random = new Random(seed);

			// Next(1, 3) has an exclusive upper bound, so this is 1 or 2, and a name never
			// contains all three parts.
			int numNameParts = random.Next(1, 3);
			while (parts.Count > numNameParts) {
				// The index to drop comes from Utils.DRandom.Index, given the current weights and
				// the original seed rather than random, so this step takes no draws from random.
				// With numNameParts 1 the loop runs twice; with 2 it runs once.
				int removeIndex = Utils.DRandom.Index(weights.ToArray(), seed);
				weights.RemoveAt(removeIndex);
				parts.RemoveAt(removeIndex);
			}

			// If we only have year left, randomly pick name or adjective
			if (parts.Count == 1 && parts[0] == NamePart.YEAR) {
				// The replacement kind is set by a coin flip on random. A name is therefore never
				// a bare year, though a year can still appear next to a name or adjective.
				parts[0] = random.NextDouble() > 0.5 ? NamePart.ADJECTIVE : NamePart.NAME;
			}

			// Parts are appended in the order drawn below, not in their order in parts.
			StringBuilder builder = new StringBuilder("");

			// Separator
			string separator = null;
			// About half of all names get a separator; when separator stays null, parts are always
			// joined directly.
			if ((float) random.NextDouble() > 0.5f) {
				// Once a separator is used, the split is roughly 30% ".", 30% "-", 30% "_" and 10%
				// space. For example, 0.55 lies in (0.4, 0.7] and picks "-".
				float separatorRng = (float) random.NextDouble();
				if (separatorRng > 0.7f) {
					separator = ".";
				} else if (separatorRng > 0.4f) {
					separator = "-";
				} else if (separatorRng > 0.1f) {
					separator = "_";
				} else {
					separator = " ";
				}
			}

			// Capitalization
			float rng2 = (float) random.NextDouble();
			Capitalization capitalization;

			// Roughly 20% UPPER, 20% TITLE and 60% LOWER. For example, rng2 0.7 is above 0.6 but
			// not above 0.8, so it picks TITLE.
			if (rng2 > 0.8f) {
				capitalization = Capitalization.UPPER;
			} else if (rng2 > 0.6f) {
				capitalization = Capitalization.TITLE;
			} else {
				capitalization = Capitalization.LOWER;
			}

			// Get name parts
			while (parts.Count > 0) {
				// Picks a random remaining part, so output order varies; a year may come before
				// the name. Each part is appended once and then removed, which ends the loop.
				int i = random.Next(0, parts.Count);
				switch (parts[i]) {
					case NamePart.NAME:
						builder.Append(Format(GetName(random), capitalization));
						break;
					case NamePart.ADJECTIVE:
						builder.Append(Format(GetAdjective(random), capitalization));
						break;
					case NamePart.YEAR:
						builder.Append(GetYear(random));
						break;
				}
				parts.RemoveAt(i);
				// A separator goes only between parts, never at the end. Even when one was chosen,
				// each gap has a further 50% chance of staying empty, so "jack_1987" and
				// "jack1987" can both arise with "_" as the separator.
				if (parts.Count > 0 && separator != null && random.NextDouble() > 0.5) {
					builder.Append(separator);
				}
			}

			string result = builder.ToString();

			// Randomly shorten, if we are lucky
			if (random.NextDouble() > 0.9f && result.Length >= 3) {
				// About 10% of results of length 3 or more lose a prefix, with the start index
				// drawn from [1, Length-3]. A length-9 result keeps between 3 and 8 characters. At
				// length 3, Next(1, 1) returns 1, which leaves 2 characters.
				return result.Substring(random.Next(1, result.Length-2));
			}
			return result;
		}

		/// <summary>
		/// Uniform pick over NAMES. Names of four or more characters have a 25% chance of being cut
		/// to a prefix.
		/// </summary>
		private static string GetName(Random random) {
			string name = NAMES[random.Next(0, NAMES.Length)];
			if (name.Length >= 4 && random.NextDouble() > 0.75) {
				// The prefix length comes from Next(2, Length-1), which is 2 to Length-2. "Oliver"
				// (6) gives "Ol", "Oli" or "Oliv", and a four-letter name always becomes two
				// letters. A returned name is never empty, which Format's TITLE branch needs.
				return name.Substring(0, random.Next(2, name.Length-1));
			}
			return name;
		}

		/// <summary>
		/// Uniform pick over ADJECTIVES, with no truncation, unlike GetName.
		/// </summary>
		private static string GetAdjective(Random random) {
			return ADJECTIVES[random.Next(0, ADJECTIVES.Length)];
		}

		/// <summary>
		/// Returns a year from the last 70 years, sometimes shortened. It reads DateTime.Now, so
		/// this part depends on the current date as well as on the seed.
		/// </summary>
		private static string GetYear(Random random) {
			int year = DateTime.Now.Year;
			// The upper bound year+1 is exclusive, so the range is year-70 through year inclusive:
			// 71 possible values.
			string yearString = random.Next(year - 70, year+1).ToString();
			float rng = (float) random.NextDouble();
			// About 10% keep only the last digit through Substring(3), 40% keep the last two
			// through Substring(2), and 50% keep all four. For example, 1987 becomes "7", "87" or
			// "1987".
			if (rng > 0.9f) {
				yearString = yearString.Substring(3);
			} else if (rng > 0.5f) {
				yearString = yearString.Substring(2);
			}
			return yearString;
		}

		/// <summary>
		/// Applies one capitalization style to a word part.
		/// </summary>
		private static string Format(string text, Capitalization capitalization) {
			switch (capitalization) {
				case Capitalization.LOWER:
					// ToLower and ToUpper follow the current culture's casing rules.
					return text.ToLower();
				case Capitalization.UPPER:
					return text.ToUpper();
				case Capitalization.TITLE:
					// Uppercases only the first character and leaves the rest untouched, so
					// "abandoned" becomes "Abandoned" and "mr" becomes "Mr". text must not be
					// empty, which holds for both word sources.
					return char.ToUpper(text[0]) + text.Substring(1);
			}
			// Reached only for a value outside the three enum members; it falls back to lowercase.
			return text.ToLower();
		}

	}

}
