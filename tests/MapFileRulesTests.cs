/*
 * Writes tiny map files into the temp folder with WriteMap and checks what MapSaveLoad and MapRepo
 * make of them: dimensions from block corners, size texts, and valid file names.
 */
using System.IO;
using UnityEngine;
using Xunit;

// The map file rules that the map list, the repository and the editor's save dialog rest on.
public class MapFileRulesTests {
	// Writes a map file header and its blocks' corners, as MapSaveLoad.SaveMap lays them out.
	static string WriteMap(string name, string magic, params int[][] corners) {
		string path = Path.Combine(Path.GetTempPath(), "maprules-" + name);
		using (var w = new BinaryWriter(File.Create(path))) {
			w.Write(magic);
			// SSV100 files have one int before the block count, later versions two.
			w.Write(0);
			if (magic != "SSV100") w.Write(0);
			// Two corner arrays per block, so the count is half their number.
			w.Write(corners.Length / 2);
			foreach (int[] c in corners) foreach (int v in c) w.Write(v);
		}
		return path;
	}

	[Fact]
	public void DimensionsSpanAllBlocksWithCornersInEitherOrder() {
		string path = WriteMap("two.ssm", "SSV103", new[] { 0, 0, 0 }, new[] { 10, 4, 20 }, new[] { 30, 2, 5 }, new[] { 25, -6, 1 });
		// Worked: across both blocks x runs 0..30, y -6..4 and z 0..20, whichever corner comes
		// first.
		Assert.Equal(new Vector3(30, 10, 20), MapSaveLoad.GetMapDimensions(path, true));
	}

	[Fact]
	public void OldFormatWithoutTheExtraIntIsRead() {
		string path = WriteMap("old.ssm", "SSV100", new[] { -5, 0, -5 }, new[] { 5, 3, 5 });
		Assert.Equal(new Vector3(10, 3, 10), MapSaveLoad.GetMapDimensions(path, true));
	}

	[Fact]
	public void UnknownOrTruncatedFilesHaveNoDimensions() {
		Assert.Equal(Vector3.zero, MapSaveLoad.GetMapDimensions(WriteMap("alien.ssm", "XYZ999", new[] { 0, 0, 0 }, new[] { 9, 9, 9 }), true));
		string cut = WriteMap("cut.ssm", "SSV103", new[] { 0, 0, 0 }, new[] { 9, 9, 9 });
		// The header takes 7 bytes and the three ints 12 more, so 20 bytes stop inside the first
		// corner.
		File.WriteAllBytes(cut, File.ReadAllBytes(cut)[..20]);
		Assert.Equal(Vector3.zero, MapSaveLoad.GetMapDimensions(cut, true));
		// A missing file also gives zero, here without the second argument.
		Assert.Equal(Vector3.zero, MapSaveLoad.GetMapDimensions("no-such-map.ssm"));
	}

	[Fact]
	public void SizeTextDescribesSizeBaseAndHeight() {
		string big = WriteMap("big.ssm", "SSV103", new[] { 0, 0, 0 }, new[] { 320, 20, 100 });
		Assert.StartsWith("Medium-Large, Stretched Base, Very Short Height (filesize: ", MapRepo.GetSizeText(big));
		string flat = WriteMap("flat.ssm2d", "SSV103", new[] { 0, 0, 0 }, new[] { 50, 50, 4 });
		// The 2D map's text has no height part.
		Assert.StartsWith("Very Small, Square Base (filesize: ", MapRepo.GetSizeText(flat));
		Assert.StartsWith("Empty (filesize: ", MapRepo.GetSizeText(WriteMap("empty.ssm", "SSV103")));
	}

	[Theory]
	[InlineData("my/map...", "my_map_")]
	[InlineData("plain name", "plain name")]
	[InlineData("a\0b", "a_b")]
	public void FileNamesAreMadeValid(string given, string made) {
		Assert.Equal(made, MapSaveLoad.MakeValidFileName(given));
	}
}
