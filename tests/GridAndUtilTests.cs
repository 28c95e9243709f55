/*
 * Tests cover three helpers. SortableBindingList is a sortable, filterable view over a List<Item>.
 * ImageOutliner turns the dark pixels of a bitmap into a GraphicsPath. ColorBlender holds number
 * and text helpers. The list tests build a fresh four-item list each time, apply sort strings or
 * filter predicates, and read the view back in its enumeration order through Shown. GetObjectView
 * must map a visible row back to the same Item instance that sits in the source list, and Refresh
 * must rebuild from that list while keeping the filter and sort.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using Xunit;

namespace GridAndUtilTests
{
	public class SortableBindingListTests
	{
		/// <summary>
		/// The order is pear 3, apple 5, fig 1, banana 5; apple and banana tie on weight, so
		/// multi-key sorts and tie order can be checked.
		/// </summary>
		private static List<Item> Fruit()
		{
			return new List<Item> { new Item("pear", 3), new Item("apple", 5), new Item("fig", 1), new Item("banana", 5) };
		}

		/// <summary>
		/// Joins the Text of each item in the order the view enumerates them, so one string shows
		/// both filtering and sorting.
		/// </summary>
		private static string Shown(SortableBindingList<Item> view)
		{
			List<string> texts = new List<string>();
			foreach (Item item in view)
			{
				texts.Add(item.Text);
			}
			return string.Join(",", texts);
		}

		/// <summary>
		/// Property names match without regard to case ("weight"), a direction may follow, and
		/// commas separate keys. In the third case weight descending puts apple and banana (5)
		/// first, Text ascending orders that tie, then pear 3 and fig 1.
		/// </summary>
		[Theory]
		[InlineData("Text", "apple,banana,fig,pear")]
		[InlineData("Text DESC", "pear,fig,banana,apple")]
		[InlineData("weight desc, Text ASC", "apple,banana,pear,fig")]
		public void ApplySort_OrdersByNamedProperties(string sort, string expected)
		{
			SortableBindingList<Item> view = new SortableBindingList<Item>(Fruit());
			view.ApplySort(sort);
			Assert.Equal(expected, Shown(view));
		}

		[Fact]
		public void ApplySort_WithUnknownName_KeepsTheOrder()
		{
			SortableBindingList<Item> view = new SortableBindingList<Item>(Fruit());
			// The test expects this StringTable string to match no property, so the list keeps its
			// current order: the insertion order at first, and after Text DESC the sorted order,
			// not the source order.
			view.ApplySort(StringTable.GetString(-123675748));
			Assert.Equal("pear,apple,fig,banana", Shown(view));

			view.ApplySort("Text DESC");
			view.ApplySort(StringTable.GetString(-123675748));
			Assert.Equal("pear,fig,banana,apple", Shown(view));
		}

		[Fact]
		public void GetObjectView_MapsRowsWhileSortedAndFiltered()
		{
			List<Item> items = Fruit();
			SortableBindingList<Item> view = new SortableBindingList<Item>(items);
			// Weight DESC, Text gives apple, banana, pear, fig; the filter on "a" then drops fig,
			// leaving three rows.
			view.ApplySort("Weight DESC, Text");
			view.ApplyFilter(item => item.Text.Contains("a"));

			Assert.Equal("apple,banana,pear", Shown(view));
			// Through IList the row count and indexer see only the filtered rows, and each row
			// must be the same instance GetObjectView returns for that index.
			IList rows = view;
			Assert.Equal(3, rows.Count);
			Assert.Same(items[1], view.GetObjectView(0).Object);
			Assert.Same(items[3], view.GetObjectView(1).Object);
			Assert.Same(items[0], view.GetObjectView(2).Object);
			for (int row = 0; row < rows.Count; row++)
			{
				Assert.Same(rows[row], view.GetObjectView(row).Object);
			}
		}

		[Fact]
		public void Refresh_RebuildsFromTheChangedList_KeepingFilterAndSort()
		{
			List<Item> items = Fruit();
			SortableBindingList<Item> view = new SortableBindingList<Item>(items);
			view.ApplySort("Text");
			view.ApplyFilter(item => item.Weight > 2);
			Assert.Equal("apple,banana,pear", Shown(view));

			// Removing apple and adding kiwi 4 and lime 0 changes only the source list; Refresh
			// reapplies Weight > 2 (dropping fig and lime) and the Text sort, giving banana, kiwi,
			// pear.
			items.RemoveAt(1);
			items.Add(new Item("kiwi", 4));
			items.Add(new Item("lime", 0));
			view.Refresh();

			Assert.Equal("banana,kiwi,pear", Shown(view));
			Assert.Equal("kiwi", view.GetObjectView(1).Object.Text);
		}

		[Fact]
		public void GridBinding_ShowsItemColumns_AndSortsByHeader()
		{
			List<Item> items = Fruit();
			SortableBindingList<Item> view = new SortableBindingList<Item>(items);
			// The grid's column set comes from ITypedList; Narration must be exposed as a column
			// beside Text and Weight.
			PropertyDescriptorCollection columns = ((ITypedList)view).GetItemProperties(null);
			Assert.NotNull(columns.Find("Text", false));
			Assert.NotNull(columns.Find("Weight", false));
			Assert.NotNull(columns.Find("Narration", false));

			IBindingList list = view;
			int resets = 0;
			// Only Reset notifications are counted; the single header sort below must raise
			// exactly one.
			list.ListChanged += (sender, e) => { if (e.ListChangedType == ListChangedType.Reset) resets++; };
			Assert.True(list.SupportsSorting);
			// Ascending by Weight gives fig 1, pear 3, then apple and banana, which tie at 5 and
			// keep their source order.
			list.ApplySort(columns["Weight"], ListSortDirection.Ascending);

			Assert.Equal("fig,pear,apple,banana", Shown(view));
			Assert.Same(items[2], view.GetObjectView(0).Object);
			Assert.Equal(1, resets);
		}
	}

	public class ImageOutlinerTests
	{
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void TraceOutline_OfADisc_CoversTheDiscOnly(bool transparentBackground)
		{
			// The disc fills the box from (20,10) to (80,70). On both a white and a transparent
			// background the traced bounds must land within a pixel of that box.
			using (Bitmap bitmap = new Bitmap(100, 80))
			{
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					graphics.Clear(transparentBackground ? Color.Transparent : Color.White);
					graphics.FillEllipse(Brushes.Black, 20, 10, 60, 60);
					// Light pixels are not part of the shape.
					graphics.FillRectangle(Brushes.LightGray, 85, 65, 10, 10);
				}

				GraphicsPath path = ImageOutliner.TraceOutline(bitmap);
				RectangleF bounds = path.GetBounds();
				Assert.InRange(bounds.Left, 19f, 21f);
				Assert.InRange(bounds.Top, 9f, 11f);
				Assert.InRange(bounds.Right, 79f, 81f);
				Assert.InRange(bounds.Bottom, 69f, 71f);

				using (Region region = new Region(path))
				{
					// (22,40) lies just inside the disc's left edge. (23,13) and (77,67) sit in
					// corners of the bounding box outside the circle, so the path must follow the
					// curve. (90,70) is on the light grey square.
					Assert.True(region.IsVisible(50, 40));
					Assert.True(region.IsVisible(22, 40));
					Assert.False(region.IsVisible(23, 13));
					Assert.False(region.IsVisible(77, 67));
					Assert.False(region.IsVisible(90, 70));
				}
			}
		}
	}

	public class ColorBlenderTests
	{
		[Fact]
		public void Blend_GivesEndpointsAndMidpoint()
		{
			// Each channel is interpolated on its own; at 0.5, A is (0+200)/2 = 100, R (10+110)/2
			// = 60, G 100, and B 127.5 comes out as 128.
			Color a = Color.FromArgb(0, 10, 200, 0);
			Color b = Color.FromArgb(200, 110, 0, 255);
			Assert.Equal(a.ToArgb(), ColorBlender.Blend(0f, a, b).ToArgb());
			Assert.Equal(b.ToArgb(), ColorBlender.Blend(1f, a, b).ToArgb());
			Color middle = ColorBlender.Blend(0.5f, a, b);
			Assert.Equal(new[] { 100, 60, 100, 128 }, new int[] { middle.A, middle.R, middle.G, middle.B });
		}

		/// <summary>
		/// The value is scaled to 0..1 within the input range, raised to the power, then mapped
		/// into the output range. Traced: 25 in 0..100 is 0.25, and 0.25^0.5 = 0.5 gives 1 + 0.5 ×
		/// 10 = 6. 15 in 10..20 is 0.5, and 0.5² = 0.25 gives 25. The last case maps 0.5 into
		/// 0.5..0.3, a falling range, giving 0.4.
		/// </summary>
		[Theory]
		[InlineData(0.5f, 25f, 0f, 100f, 1f, 11f, 6f)]
		[InlineData(0.5f, 0f, 0f, 100f, 1f, 11f, 1f)]
		[InlineData(2f, 15f, 10f, 20f, 0f, 100f, 25f)]
		[InlineData(1f, 50f, 0f, 100f, 0.5f, 0.3f, 0.4f)]
		public void ApplyPowerCurve_MapsThroughThePower(float power, float value, float inMin, float inMax, float outMin, float outMax, float expected)
		{
			Assert.Equal(expected, ColorBlender.ApplyPowerCurve(power, value, inMin, inMax, outMin, outMax), 4);
		}

		[Fact]
		public void Interpolate_And_NextGaussian()
		{
			// Halfway from 40 to 280 is 40 + 0.5 × 240 = 160.
			Assert.Equal(160f, ColorBlender.Interpolate(0.5f, 40, 280));
			// A fixed seed keeps the sample fixed; 20000 draws should have a mean near 0 and a
			// mean square near 1, as a standard normal does.
			Random random = new Random(7);
			double sum = 0, squares = 0;
			const int count = 20000;
			for (int i = 0; i < count; i++)
			{
				double x = ColorBlender.NextGaussian(random);
				sum += x;
				squares += x * x;
			}
			Assert.InRange(sum / count, -0.05, 0.05);
			Assert.InRange(squares / count, 0.93, 1.07);
		}

		/// <summary>
		/// Punctuation at either end of a token is removed. Inner apostrophes and hyphens, letters
		/// outside ASCII and digits are kept, and a token made only of punctuation becomes empty.
		/// </summary>
		[Theory]
		[InlineData("(don't!)", "don't")]
		[InlineData("well-known,", "well-known")]
		[InlineData("\"Über.\"", "Über")]
		[InlineData("--;", "")]
		[InlineData("R2D2", "R2D2")]
		public void CleanWord_KeepsOnlyWordCharacters(string token, string expected)
		{
			Assert.Equal(expected, ColorBlender.CleanWord(token));
		}
	}
}
