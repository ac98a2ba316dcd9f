using System.Collections.Generic;
using System.Linq;
using Xunit;

[Collection("Engine")]
public class MusicTests
{
	[Fact]
	public void ChordNamesAreStandardizedAndSimplified()
	{
		Assert.Equal("A#m7", ChordService.StandardizedChord("Bbmin7"));
		Assert.Equal("A#m", ChordService.SimplifiedChord("Bbm7"));
		Assert.Equal("C", ChordService.SimplifiedChord("Cmaj7/G"));
		Assert.Equal("m7", ChordService.TypeForChord("Amin7"));
		Assert.True(ChordService.IsMinor("Am7"));
		Assert.False(ChordService.IsMinor("Amaj7"));
		Assert.True(ChordService.IsBasicChord("Bb"));
		Assert.False(ChordService.IsBasicChord("G7"));
	}

	[Fact]
	public void TransposingMovesAFifthAndKeepsTheType()
	{
		Assert.Equal("Em7", ChordService.TransposeUp("Am7"));
		Assert.Equal("A#/D", ChordService.TransposeDown("F/A"));
		Assert.Null(ChordService.TransposeUp("_"));
	}

	[Fact]
	public void FingeringsFollowTheLevel()
	{
		// Open A minor, strings from the highest: e0 B1 G2 D2 A0 E muted.
		var frets = new List<int>();
		for (int i = 0; i < ChordService.StringCount; i++) frets.Add(ChordService.FretIndex("Am7", i, ChordLevel.Hard));
		Assert.Equal(new[] { 0, 1, 2, 2, 0, -1 }, frets);
		Assert.Equal(-1, ChordService.FretIndex("Am", 4, ChordLevel.Easy));
		Assert.Equal(1, ChordService.FretIndex("Am7", 1, ChordLevel.Advanced) - 0);
	}

	[Fact]
	public void MissingChordsAreMovedShapesWithTheRightPitches()
	{
		foreach (var chord in ChordService.BasicChords) {
			var root = ChordService.BaseNoteForChord(chord);
			var wanted = new HashSet<string> { root };
			foreach (int p in ChordService.PitchesForChordForRange(chord, 1, 3)) wanted.Add(ChordService.NoteNameForPitch(p));
			for (int i = 0; i < ChordService.StringCount; i++) {
				int fret = ChordService.FretIndex(chord, i, ChordLevel.Hard);
				if (fret >= 0) Assert.Contains(ChordService.NoteNameForPitch(ChordService.PitchForFretOnString(i, fret)), wanted);
				Assert.InRange(ChordService.FingerIndex(chord, i, ChordLevel.Hard), 0, 4);
			}
		}
		Assert.Equal(new List<int> { 62, 65, 69 }, ChordService.PitchesForChordForRange("Dm", 1, 3));
	}

	private const string Score = @"<?xml version='1.0'?>
<!DOCTYPE score-partwise PUBLIC '-//Recordare//DTD MusicXML 3.1 Partwise//EN' 'http://www.musicxml.org/dtds/partwise.dtd'>
<score-partwise>
  <part-list>
    <score-part id='P1'><part-name>Voice</part-name></score-part>
    <score-part id='P2'><part-name>Drums</part-name>
      <score-instrument id='P2-I36'><instrument-name>Kick</instrument-name></score-instrument>
      <midi-instrument id='P2-I36'><midi-channel>10</midi-channel><midi-unpitched>37</midi-unpitched><volume>50</volume></midi-instrument>
    </score-part>
  </part-list>
  <part id='P1'>
    <measure number='1'>
      <attributes><divisions>2</divisions><key><fifths>-1</fifths><mode>major</mode></key><time symbol='common'><beats>4</beats><beat-type>4</beat-type></time></attributes>
      <direction><direction-type><words>strum-8-1</words></direction-type><sound tempo='96'/></direction>
      <harmony><root><root-step>B</root-step><root-alter>-1</root-alter></root><kind>minor-seventh</kind></harmony>
      <note><pitch><step>F</step><alter>1</alter><octave>4</octave></pitch><duration>4</duration><tie type='start'/><lyric><syllabic>begin</syllabic><text>Hel</text></lyric></note>
      <harmony><root><root-step>F</root-step></root><kind text='7'>dominant</kind><bass><bass-step>A</bass-step></bass><offset>2</offset></harmony>
      <note><pitch><step>F</step><alter>1</alter><octave>4</octave></pitch><duration>4</duration><tie type='stop'/><tie type='start'/></note>
    </measure>
    <measure number='2'>
      <note><rest/><duration>8</duration></note>
    </measure>
  </part>
  <part id='P2'>
    <measure number='1'><note><unpitched><display-step>F</display-step><display-octave>4</display-octave></unpitched><duration>8</duration></note></measure>
  </part>
</score-partwise>";

	[Fact]
	public void MusicXmlReaderReadsPartsMeasuresNotesAndChordSymbols()
	{
		var score = MusicXml.MusicXmlReader.GetScoreFromXml(Score);
		Assert.Equal(new[] { "Voice", "Drums" }, score.Parts.ConvertAll(p => p.Name));
		var measure = score.Parts[0].Measures[0];
		Assert.Equal(96, measure.Tempo);
		Assert.Equal("8-1", measure.Strum);
		Assert.Equal(-1, measure.Attributes.Key.Fifths);
		Assert.Equal(MusicXml.Domain.TimeSymbol.Common, measure.Attributes.Time.Symbol);
		var chords = measure.MeasureElements.FindAll(e => e.Type == MusicXml.Domain.MeasureElementType.Harmony).ConvertAll(e => (MusicXml.Domain.Harmony)e.Element);
		Assert.Equal(new[] { "Bbm7", "F7/A" }, chords.ConvertAll(h => h.Chord));
		Assert.Equal(2, chords[1].Offset.value);
		var notes = measure.MeasureElements.FindAll(e => e.Type == MusicXml.Domain.MeasureElementType.Note).ConvertAll(e => (MusicXml.Domain.Note)e.Element);
		Assert.Equal(1, notes[0].Pitch.Alter);
		Assert.Equal(MusicXml.Domain.Note.TieType.Start, notes[0].Tie);
		Assert.Equal(MusicXml.Domain.Note.TieType.Continue, notes[1].Tie);
		Assert.Equal(MusicXml.Domain.Syllabic.Begin, notes[0].Lyric.Syllabic);
		Assert.Equal("", notes[1].Lyric.Text ?? "");
		Assert.True(((MusicXml.Domain.Note)score.Parts[0].Measures[1].MeasureElements[0].Element).IsRest);
		var drums = score.Parts[1];
		Assert.Equal(37, drums.Instruments[0].Key);
		Assert.Equal(0.5f, drums.Instruments[0].Volume);
		Assert.Equal("P2-I36", ((MusicXml.Domain.Note)drums.Measures[0].MeasureElements[0].Element).Instrument);
	}

	[Fact]
	public void SongAssignBuildsMelodyLyricsChordsDrumsRowsAndStrums()
	{
		var song = new Song();
		song.Assign(Score);
		Assert.Equal(96f, song.tempo.bpm);
		Assert.Equal(2u, song.tempo.beats);
		Assert.Equal(4f, song.timeSignature.BeatsPerMeasure);
		Assert.Equal(1, song.transpose);
		Assert.Equal("strum-8-1", song.strumPattern.ID);
		Assert.Equal(new[] { "Bbm7", "F7/A" }, song.chords[0].Select(c => c.id));
		Assert.Equal(0.25f, song.chords[0][0].length);
		// The tied F#4 is one note over the whole measure.
		Assert.Equal(54, song.melody[0].Single().pitch);
		Assert.Equal(1f, song.melody[0].Single().length);
		Assert.StartsWith("Hel-", song.songRows[0].lyricsString);
		Assert.Equal(new[] { "0" }, song.kicks[0]);
		// strum-8-1 "d.du.udu" over two chords: the second chord takes over from the third slot.
		Assert.Equal(new[] { "Bbm7", "F7/A", "F7/A", "F7/A", "F7/A", "F7/A" }, song.strums[0].Select(c => c.id));
		Assert.Equal(0.25f, song.strums[0][0].length);
		Assert.Equal(Chord.StrumDirection.Up, song.strums[0][2].strum);
	}

	[Fact]
	public void SongKnowsItsLengthAndTheRowPlayingAtATime()
	{
		var song = new Song();
		song.Assign(Score);
		// Two 4/4 measures at 96 bpm last 5 s, a measure per row.
		Assert.Equal(5f, song.songLength, 3);
		Assert.Equal(0, song.getCurrentRowForTimeinterval(2.4f));
		Assert.Equal(1, song.getCurrentRowForTimeinterval(2.6f));
		Assert.Equal(1, song.getCurrentRowForTimeinterval(9f));
		Assert.Equal(new HashSet<string> { "Bbm7", "F7/A" }, song.usedChords());
	}

	[Fact]
	public void SongXmlInThreeFourPlaysThreeBeatsABar()
	{
		var song = new Song();
		song.AssignMellevelXml(@"<song><metadata><artist>Ann</artist><title>Waltz</title><id>w1</id></metadata>
<tempos><tempo><bpm>60</bpm><beats>2</beats></tempo></tempos>
<timesignatures><timesignature><ts>3</ts><beats>2</beats></timesignature></timesignatures>
<chords>G,C,</chords><melody>60 62 64,65 _ z,</melody><claps>0 1 1,0 1 1,</claps></song>");
		Assert.Equal(3f, song.timeSignature.BeatsPerMeasure);
		// Two bars of three beats at 60 bpm last 6 s.
		Assert.Equal(6f, song.songLength, 3);
	}

	[Fact]
	public void SongCostRatesChordsAndChangesThatTheTablesLeaveOutAsTheCostliestRatedOnes()
	{
		var song = new Song { chordNames = new List<string> { "Am", "Dm" } };
		song.chordChangeToStatistics = new Dictionary<Song.ChordChange, Song.ChordChangeStatistics> {
			{ new Song.ChordChange("Am", "Dm"), new Song.ChordChangeStatistics { fastWeight = 1, slowWeight = 1, maxWeight = 1, count = 1 } }
		};
		var ukulele = new UnityEngine.GameObject("Ukulele").AddComponent<UkuleleMusicalFeatureEvaluator>();
		Assert.Equal(4.9f, ukulele.ChordCost("Cmaj7"));
		Assert.Equal(0.9f, ukulele.ChordChangeCost("Am", "Dm"));
		Assert.Equal(ukulele.SongCost(song, ChordLevel.Easy, c => 4.7f), ukulele.SongCost(song, ChordLevel.Easy, ukulele.ChordCost));

		var guitar = new UnityEngine.GameObject("Guitar").AddComponent<GuitarMusicalFeatureEvaluator>();
		Assert.Equal(160f, guitar.ChordCost("B7"));
		Assert.Equal(390f, guitar.ChordChangeCost("B", "C"));
	}

	[Fact]
	public void SongTransposesChordsMelodyAndRowsAndBack()
	{
		var song = new Song();
		song.Assign(Score);
		Assert.True(song.CanTransposeUp());
		song.UseTransposeType(TransposeType.TransposedUp);
		Assert.Equal(new[] { "Fm7", "C7/E" }, song.songRows[0].chords.Select(c => c.id));
		Assert.Equal(61, song.melody[0][0].pitch);
		song.UseTransposeType(TransposeType.Normal);
		Assert.Equal("Bbm7", song.songRows[0].chords[0].id);
	}

	[Fact]
	public void ChordProgressionFilterGivesTheFollowingChords()
	{
		Assert.Equal(new List<string> { "A", "Am" }, ChordProgressionFilter.GetFilteredChords("Asus4"));
		Assert.DoesNotContain("D5", ChordProgressionFilter.GetFilteredChords("D5"));
		Assert.Null(ChordProgressionFilter.GetFilteredChords("H7"));
	}

	[Fact]
	public void SongCategoryFiltersByTextChordsAndProChords()
	{
		var category = new SongCategory();
		category.AddSong(new Song { songIdInList = "1", artist = "Alpha", title = "Rain", chordNames = new List<string> { "Am7", "C" } });
		category.AddSong(new Song { songIdInList = "2", artist = "Beta", title = "Sun", chordNames = new List<string> { "Bb", "F" }, chordLevel = ChordLevel.Advanced });
		category.SetFilter("rain", new List<string>());
		Assert.Equal(new[] { "1" }, category.GetSongs().Select(s => s.songIdInList));
		// A song using an excluded chord, even as a seventh or flat spelling, is dropped.
		category.SetFilter(null, new List<string> { "Am" });
		Assert.Equal(new[] { "2" }, category.GetSongs().Select(s => s.songIdInList));
		category.SetFilter("", new List<string> { "A#" });
		Assert.Equal(new[] { "1" }, category.GetSongs().Select(s => s.songIdInList));
		category.SetFilter("", new List<string>(), true);
		Assert.Equal(new[] { "2" }, category.GetSongs().Select(s => s.songIdInList));
	}

	[Fact]
	public void FingerPickingPatternIsReadFromItsTabPart()
	{
		var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "music-tests-picking.xml");
		System.IO.File.WriteAllText(path, @"<score-partwise><part-list>
  <score-part id='P1'><part-name>pluck-8-0</part-name></score-part>
  <score-part id='P2'><part-name>pluck-6-0</part-name></score-part></part-list>
<part id='P1'><measure><attributes><divisions>2</divisions><time><beats>4</beats><beat-type>4</beat-type></time></attributes>
  <note><rest/><duration>8</duration></note></measure></part>
<part id='P2'><measure><attributes><divisions>2</divisions><time><beats>6</beats><beat-type>8</beat-type></time></attributes>
  <harmony><root><root-step>A</root-step></root><kind>minor</kind></harmony>
  <note><pitch><step>A</step><octave>2</octave></pitch><duration>2</duration><notations><technical><string>5</string><fret>0</fret><fingering>T</fingering></technical></notations></note>
  <note><pitch><step>C</step><octave>4</octave></pitch><duration>4</duration><notations><technical><string>2</string><fret>1</fret><fingering>1</fingering></technical></notations></note>
</measure></part></score-partwise>");
		var configuration = new FingerPickingConfigurationDeserializer().Deserialize(path, "pluck-6-0");
		Assert.Equal("Am", configuration.chord);
		Assert.Equal(6, configuration.timeSignature.beats);
		Assert.Equal(8, configuration.timeSignature.type);
		Assert.Equal(new[] { 4, 1 }, configuration.notes.Select(n => n.stringIndex));
		Assert.Equal(new[] { 0, 1 }, configuration.notes.Select(n => n.fretIndex));
		Assert.Equal(new[] { "T", "1" }, configuration.notes.Select(n => n.fingering));
		// A 6/8 measure has 6 divisions here: a quarter is a third of it.
		Assert.Equal(new[] { 1 / 3f, 2 / 3f }, configuration.notes.Select(n => n.duration));

		// The shipped patterns: one for each pluck id the strums map to, each filling its measure.
		foreach (var strum in new[] { "strum-4-1", "pluck-4-1", "strum-6-0", "strum-8-0", "strum-8-1", "strum-8-2", "strum-12-0", "strum-12-1" }) {
			var pattern = new FingerPickingConfigurationDeserializer().Deserialize("Fingerpicking_Patterns.xml", StrumToFingerPickingMapper.Map(strum)[0]);
			Assert.Equal(1f, pattern.notes.Sum(n => n.duration), 3);
			Assert.NotEmpty(pattern.chord);
		}
	}

	[Fact]
	public void BeatExerciseSongAlternatesItsChordsFromTheTemplate()
	{
		var model = new UnityEngine.GameObject("beat").AddComponent<Melnovel.ChordBeatExerciseActivityPerformerModel>();
		model.onModelChanged = new UnityEngine.Events.UnityEvent();
		model.Activity = new Melnovel.ChordBeatExerciseActivityPool().ActivityForKey<Peldevio.IChordBeatExerciseActivity>("A,D,E");
		model.Configuration = 20;
		Song song = null;
		model.LoadSong(s => song = s, null, null);
		// 20 chords a minute at 40 beats a minute: ten measures of two chords, and the first chord to close.
		Assert.Equal(11, song.chords.Count);
		Assert.Equal(new[] { "A", "D", "E", "D", "A", "D" }, song.Chords().Take(6).Select(c => c.id));
		Assert.Equal("A", song.Chords().Last().id);
		Assert.Equal(new[] { "1", "1.5" }, song.kicks[1]);
	}

	[Fact]
	public void EachBeatExerciseFromTheChordRollsReportsItsOwnSpeed()
	{
		UnityEngine.Host.Reset();
		MediaTests.ChordMediaScene();
		bool skinned = false;
		SkinManager.Instance.onSkinWasChanged += () => skinned = true;
		Assert.True(MediaTests.RunUntil(() => skinned));
		UnityEngine.GameObject Holder() => new UnityEngine.GameObject();
		var exercise = Holder().AddComponent<PlayerExerciseController>();
		exercise.pages = new[] { Holder(), Holder(), Holder(), Holder() };
		exercise.firstChordImage = exercise.secondChordImage = exercise.firstChordChart = exercise.secondChordChart = Holder().AddComponent<UnityEngine.UI.Image>();
		exercise.OnStartExercise = new UnityEngine.Events.UnityEvent();
		exercise.OnPlayerExerciseFinished = new PlayerExerciseController.PlayerExcerciseFinished();
		exercise.OnPlayerExerciseFinishedFirstTime = new PlayerExerciseController.PlayerExcerciseFinishedFirstTime();
		var reports = new List<string>();
		exercise.OnPlayerExerciseFinished.AddListener((speed, a, b, c) => reports.Add(a + b + c + speed));
		exercise.OnPlayerExerciseFinishedFirstTime.AddListener((speed, a, b, c) => reports.Add(a + b + c + speed));
		var rolls = Holder().AddComponent<ChordRollController>();
		rolls.m_beatExerciser = exercise;
		rolls.m_rollBases = new List<ChordRoll> { Holder().AddComponent<ChordRoll>(), Holder().AddComponent<ChordRoll>(), Holder().AddComponent<ChordRoll>() };
		void Exercise(int speed, params string[] chords)
		{
			for (int i = 0; i < 3; i++) rolls.m_rollBases[i].activeChord = chords[i];
			rolls.OnClick(speed);
			exercise.UserRespondedComfortable();
		}

		Exercise(40, "A", "E", "Am");
		exercise.DismissExercise();
		Exercise(20, "Am", "Em", ChordRollController.EMPTY_CHORD_NAME);
		exercise.StartFasterExercise();
		exercise.UserRespondedUncomfortable();
		exercise.DismissExercise();
		Assert.Equal(new[] { "AEAm40", "AmEm20" }, reports);
	}

	[Fact]
	public void SongPlayResultCountsOnlyChordsTheTrajectoryReached()
	{
		var chords = new List<SongPlayResult.Chord> { new SongPlayResult.Chord("A", 0, 1), new SongPlayResult.Chord("D", 1, 1), new SongPlayResult.Chord("E", 2, 1) };
		chords[0].isCounted = chords[0].isDetected = true;
		chords[1].isCounted = true;
		chords[2].isDetected = true;
		var result = SongPlayResult.ResultForTrajectory(chords);
		Assert.Equal(1, result.DetectedCount);
		Assert.Equal(2, result.TotalCount);
		Assert.Equal(0.5f, result.Score);
		Assert.Equal(0f, SongPlayResult.ResultForTrajectory(new List<SongPlayResult.Chord>()).Score);
	}

	[Fact]
	public void CatalogXmlGivesCategoriesWithTheirSongs()
	{
		var categories = SongCatalogParser.ParseSongCategoriesXml(@"<catalog>
  <category name='SONGPACKS'><song id='x'><title>Pack</title></song></category>
  <category name='Country Hits' type='offline'>
    <song id='s1' free='true' timestamp='2020-01-02T03:04:05Z'><title>Road</title><artist>Ann</artist><chord>G</chord><chord>Bb</chord>
      <strum>strum-8-2</strum><transpose>2</transpose><chordType>pro</chordType></song>
    <song id='s2'><title>Field</title><artist>Bob</artist><chord>G</chord><chord>Cmaj7</chord></song>
  </category>
  <category name='Empty'></category>
</catalog>");
		var category = Assert.Single(categories);
		Assert.Equal("Country Hits", category.GetName());
		Assert.True(category.IsAvailableOffline);
		var road = category.GetSong("s1");
		Assert.True(road.isFree);
		Assert.Equal("Road", road.title);
		Assert.Equal("Ann", road.artist);
		Assert.Equal(new[] { "G", "Bb" }, road.chordNames);
		Assert.Equal(ChordLevel.Hard, road.chordLevel);
		Assert.Equal("strum-8-2", road.strumPattern.ID);
		Assert.Equal(2, road.transpose);
		Assert.True(road.isProChordXml);
		Assert.Equal(Genre.Country, road.genre);
		// A chord that is no basic chord makes the song an advanced one.
		Assert.Equal(ChordLevel.Advanced, category.GetSong("s2").chordLevel);
	}

	[Fact]
	public void JsonCatalogGivesCategoriesWithSongAttributes()
	{
		var categories = SongCatalogParser.ParseSongCategories(SimpleJSON.JSON.Parse(@"{
  'artists': [ { 'uid': 'a1', 'name': 'Ann' } ],
  'songs': [ { 'uid': 's1', 'artist': 'a1', 'title': 'Road', 'freeDownload': true,
    'musicDataModifiedAt': '2020-01-02T03:04:05.678Z', 'publishedAt': '2020-01-01T00:00:00Z',
    'musicAttributes': { 'tempo': 92, 'length': 40, 'timeSignature': { 'beats': 6, 'beatType': 8 },
      'chords': [ 'G', 'Em7' ], 'strum': 'strum-6-0', 'keySignature': { 'fifths': 1, 'mode': 'major' },
      'chordChanges': { 'G:Em7': { 'fastWeight': 0.5, 'slowWeight': 0.25, 'maxWeight': 1, 'count': 3 } } } } ],
  'categories': [ { 'name': 'Worship', 'songs': [ 's1' ] } ]
}".Replace('\'', '"')));
		var song = Assert.Single(Assert.Single(categories).GetAllSongs());
		Assert.Equal("Ann", song.artist);
		Assert.Equal(92f, song.tempo.bpm);
		Assert.Equal(40u, song.tempo.beats);
		Assert.Equal(3f, song.timeSignature.BeatsPerMeasure);
		Assert.Equal(ChordLevel.Advanced, song.chordLevel);
		Assert.Equal("strum-6-0", song.strumPattern.ID);
		Assert.Equal("G", song.keySignature.ToString());
		Assert.Equal(3, song.chordChangeToStatistics[new Song.ChordChange("G", "Em7")].count);
		Assert.Equal(Genre.Christian, song.genre);
	}

	private static StrumDetector StrumDetectorFor(params string[] chords)
	{
		var detector = new UnityEngine.GameObject("strum").AddComponent<StrumDetector>();
		detector.onStrumBegan = new UnityEngine.Events.UnityEventWithString();
		detector.onStrumCompleted = new UnityEngine.Events.UnityEventWithString();
		detector.onStrumFailed = new UnityEngine.Events.UnityEventWithString();
		detector.chords = chords;
		// The open A minor shape of the hard level, highest string first, the low E unplayed.
		int[] frets = { 0, 1, 2, 2, 0, 0 };
		for (int i = 0; i < frets.Length; i++) detector.SetFretForString(frets[i], i);
		// Strokes count for a strum span of 1.2 s; the clock starts past it.
		UnityEngine.Host.RunUntil(() => false, 1.5f);
		return detector;
	}

	[Fact]
	public void StrumDetectorCompletesAStrumOverTheChordsStrings()
	{
		var detector = StrumDetectorFor("C", "Am");
		Assert.Equal("Am", detector.chord);
		var completed = new List<string>();
		detector.onStrumCompleted.AddListener(completed.Add);
		int[] frets = { 0, 1, 2, 2, 0 };
		for (int i = 4; i >= 0; i--) detector.StrokeFretWithString(frets[i], i);
		Assert.Equal(new[] { "Am" }, completed);
	}

	[Fact]
	public void StrumDetectorFailsWhenTheChordIsLeftMidStrum()
	{
		var detector = StrumDetectorFor("C", "Am");
		var failed = new List<string>();
		detector.onStrumFailed.AddListener(failed.Add);
		detector.StrokeFretWithString(0, 4);
		detector.StrokeFretWithString(2, 3);
		detector.SetFretForString(0, 1);
		Assert.Null(detector.chord);
		Assert.Equal(new[] { "Am" }, failed);
	}

	[Fact]
	public void ChordDefinitionReplacesTuningAndShapesUntilReset()
	{
		int changes = 0;
		System.Action changed = () => changes++;
		ChordService.onChordDefinitionChanged += changed;
		try {
			// A ukulele: G4 C4 E4 A4, the highest string last.
			ChordService.ChordDefinition = "tuning 67 60 64 69\nC 0003 0003\n";
			Assert.Equal(4, ChordService.StringCount);
			Assert.Equal("A", ChordService.NoteNameForString(0));
			Assert.Equal(3, ChordService.FretIndex("C", 0, ChordLevel.Hard));
			// D is the C shape two frets up, barred by the first finger.
			Assert.Equal(new[] { 5, 2, 2, 2 }, Enumerable.Range(0, 4).Select(i => ChordService.FretIndex("D", i, ChordLevel.Hard)));
			Assert.Equal(new[] { 4, 1, 1, 1 }, Enumerable.Range(0, 4).Select(i => ChordService.FingerIndex("D", i, ChordLevel.Hard)));
			Assert.False(ChordService.IsValid("Am"));
		} finally {
			ChordService.ChordDefinition = null;
			ChordService.onChordDefinitionChanged -= changed;
		}
		Assert.Equal(2, changes);
		Assert.Equal(6, ChordService.StringCount);
		Assert.True(ChordService.IsValid("Am"));
	}

	[Fact]
	public void StrumsBecomeStringNotesInTheStrokesDirection()
	{
		var chords = new List<Chord> { new Chord("Am", 0.5f, Chord.StrumDirection.Down), new Chord("Am", 0.5f, Chord.StrumDirection.Up) };
		var events = SongFormatter.strumsToTimeEventContainer(chords, 1);
		var notes = Enumerable.Range(0, events.Count).Select(i => (TimeEventNote)events[i]).ToList();
		// A down stroke sounds A2 E3 A3 C4 E4 from the low string up; the up stroke the other way.
		Assert.Equal(new[] { 45, 52, 57, 60, 64, 64, 60, 57, 52, 45 }, notes.Select(n => n.note % 128));
		Assert.Equal(new[] { 4, 3, 2, 1, 0, 0, 1, 2, 3, 4 }, notes.Select(n => n.note / 128));
		Assert.All(notes.Take(5), n => Assert.InRange(n.barPosition, 0f, 0.1f));
		Assert.All(notes.Skip(5), n => Assert.InRange(n.barPosition, 0.5f, 0.6f));
	}

	[Fact]
	public void SongInAnotherKeyIsTranslatedByFifths()
	{
		// The score is in F (one flat); a song listed in C is moved a fifth up.
		var song = new Song { translation = new UnityEngine.GameObject("translation").AddComponent<TransposeSongTranslation>() };
		song.Assign(Score);
		Assert.Equal("Fm7", song.chords[0][0].id);
		Assert.Equal(54 + 7, song.melody[0][0].pitch);
	}

	[Fact]
	public void OnlineCatalogReadsItsDelegatesCatalogAndKeepsSongbookAndPlaylist()
	{
		var go = new UnityEngine.GameObject("catalog");
		go.SetActive(false);
		var source = go.AddComponent<OnlineSongCatalogDelegate>();
		var catalog = go.AddComponent<OnlineSongCatalog>();
		catalog.onCatalogUpdate = new SongCatalog.SongListEvent();
		typeof(OnlineSongCatalogDelegate).GetField("offlineCatalogSource", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
			.SetValue(source, new UnityEngine.TextAsset(@"{'artists':[{'uid':'a','name':'Ann'}],'songs':[{'uid':'s1','artist':'a','title':'Road','freeDownload':false,
'musicDataModifiedAt':'2020-01-01T00:00:00Z','publishedAt':'2020-01-01T00:00:00Z','musicAttributes':{'tempo':90,'length':4,
'timeSignature':{'beats':4,'beatType':4},'chords':['G'],'strum':'strum-8-1','keySignature':{'fifths':0,'mode':'major'},'chordChanges':{}}}],
'categories':[{'name':'Pop','songs':['s1']}]}".Replace('\'', '"')));
		int updates = 0;
		catalog.onCatalogUpdate.AddListener(c => updates++);
		catalog.Delegate = source;
		Assert.Equal(1, updates);
		var song = catalog.GetSongById("s1");
		Assert.Equal("Road", song.title);
		catalog.AddSongToMyPlaylist(song);
		Assert.Equal(1, catalog.MyPlaylistCategory.NumSongs());
		catalog.RemoveSongFromMyPlaylist(song);
		Assert.Equal(0, catalog.MyPlaylistCategory.NumSongs());
		PlayerProfile.AddSongbookSongId("", "s1");
		// Clearing the song cache keeps the songbook and does not count its songs as cached.
		PlayerProfile.ClearCache();
		Assert.Empty(PlayerProfile.CachedSongIds);
		catalog.UpdateMySongbook();
		Assert.Equal(1, catalog.MySongbookCategory.NumSongs());
		catalog.RemoveSongFromMySongbook(song);
		Assert.Equal(0, catalog.MySongbookCategory.NumSongs());
		// Neither cached nor downloadable: the request fails.
		go.SetActive(true);
		bool failed = false;
		catalog.RequestSong(song, s => { }, () => failed = true);
		Assert.True(failed);
	}
}
