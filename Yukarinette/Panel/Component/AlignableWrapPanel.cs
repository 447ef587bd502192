/*
 * Lays out children left to right and wraps them onto a new line when the next one would overflow
 * the available width, then offsets each line according to HorizontalContentAlignment.
 * MeasureOverride and ArrangeOverride apply the same wrapping rule to the children's desired
 * sizes, so the lines found during arrange match the size reported by measure. ArrangeLine then
 * places one line's children side by side. A child wider than the whole width gets a line to
 * itself.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace Yukarinette.Panel.Component
{
	public class AlignableWrapPanel : System.Windows.Controls.Panel
	{
		/// <summary>
		/// Defaults to Left. AffectsArrange makes a change re-run arrange only, because the
		/// alignment moves lines without changing the measured size.
		/// </summary>
		public static readonly DependencyProperty HorizontalContentAlignmentProperty =
			DependencyProperty.Register( "HorizontalContentAlignment", typeof( HorizontalAlignment ), typeof( AlignableWrapPanel ), new FrameworkPropertyMetadata( HorizontalAlignment.Left, FrameworkPropertyMetadataOptions.AffectsArrange ) );
		public HorizontalAlignment HorizontalContentAlignment
		{
			get { return ( HorizontalAlignment )GetValue( HorizontalContentAlignmentProperty ); }
			set { SetValue( HorizontalContentAlignmentProperty, value ); }
		}

		/// <summary>
		/// レイアウトパス中に子のレイアウトのサイズ変更を測定します。
		/// </summary>
		/// <param name="constraint">このメソッドがコールされるときのコンテキスト。</param>
		/// <returns>このUIElementのために必要なサイズ。</returns>
		protected override Size MeasureOverride( Size constraint )
		{
			var currentLineSize = new Size();
			var panelSize = new Size();

			var children = this.InternalChildren;
			for ( int i = 0; i < children.Count; i++ )
			{
				var child = children[ i ];

				child.Measure( constraint );

				var childDesiredSize = child.DesiredSize;
				// A child fits when the line width plus its width is at most the constraint; e.g.
				// at width 100, children 40, 50 and 30 wide give lines of 90 and 30, so the panel
				// reports width 90.
				if ( currentLineSize.Width + childDesiredSize.Width > constraint.Width )
				{
					panelSize.Width = Math.Max( currentLineSize.Width, panelSize.Width );
					panelSize.Height += currentLineSize.Height;
					currentLineSize = childDesiredSize;

					// A child wider than the constraint is closed off at once as its own line, and
					// the next child starts a fresh empty line.
					if ( childDesiredSize.Width > constraint.Width )
					{
						panelSize.Width = Math.Max( childDesiredSize.Width, panelSize.Width );
						panelSize.Height += childDesiredSize.Height;
						currentLineSize = new Size();
					}
				}
				else
				{
					currentLineSize.Width += childDesiredSize.Width;
					currentLineSize.Height = Math.Max( childDesiredSize.Height, currentLineSize.Height );
				}
			}

			// Adds the last, still open line; with no children the result is zero by zero.
			panelSize.Width = Math.Max( currentLineSize.Width, panelSize.Width );
			panelSize.Height += currentLineSize.Height;
			return panelSize;
		}

		/// <summary>
		/// 親インスタンスの派生クラスがオーバーライドすると、そのインスタンスの最終的なサイズが設定されます。
		/// </summary>
		/// <param name="arrangeBounds">
		/// アレンジされるときの子オブジェクトに使用される親の計算された領域サイズ。
		/// </param>
		/// <returns>実際に使用される領域。</returns>
		protected override Size ArrangeOverride( Size arrangeBounds )
		{
			var firstInLine = 0;
			var currentLineSize = new Size();
			double accumulatedHeight = 0.0;

			var children = this.InternalChildren;
			for ( int i = 0; i < children.Count; i++ )
			{
				var childDesiredSize = children[ i ].DesiredSize;
				// Same wrapping test as MeasureOverride, so the lines here match the measured
				// layout; each closed line runs from firstInLine up to, but not including, i.
				if ( currentLineSize.Width + childDesiredSize.Width > arrangeBounds.Width )
				{
					//arrange the line
					this.ArrangeLine( accumulatedHeight, currentLineSize, arrangeBounds.Width, firstInLine, i );
					accumulatedHeight += currentLineSize.Height;
					currentLineSize = childDesiredSize;

					// An oversized child is placed alone on its own line, and firstInLine moves
					// past it.
					if ( childDesiredSize.Width > arrangeBounds.Width )
					{
						//arrange the line
						this.ArrangeLine( accumulatedHeight, childDesiredSize, arrangeBounds.Width, i, i + 1 );
						accumulatedHeight += childDesiredSize.Height;
						currentLineSize = new Size();
						firstInLine = i + 1;
						continue;
					}

					firstInLine = i;
				}
				else
				{
					currentLineSize.Width += childDesiredSize.Width;
					currentLineSize.Height = Math.Max( childDesiredSize.Height, currentLineSize.Height );
				}
			}
			// Places the trailing line unless the last child already ended a line on its own.
			if ( firstInLine < children.Count )
			{
				this.ArrangeLine( accumulatedHeight, currentLineSize, arrangeBounds.Width, firstInLine, children.Count );
			}

			return arrangeBounds;
		}

		/// <summary>
		/// 渡されたパラメータに基づいて、行内のアイテムを配置します。
		/// </summary>
		void ArrangeLine( double y, Size lineSize, double boundsWidth, int start, int end )
		{
			double x = 0;
			if ( this.HorizontalContentAlignment == HorizontalAlignment.Center )
			{
				x = ( boundsWidth - lineSize.Width ) / 2;
			}
			else if ( this.HorizontalContentAlignment == HorizontalAlignment.Right )
			{
				x = boundsWidth - lineSize.Width;
			}

			var children = this.InternalChildren;
			for ( int i = start; i < end; i++ )
			{
				var child = children[ i ];
				// Each child gets its desired width but the full line height as its slot.
				child.Arrange( new Rect( x, y, child.DesiredSize.Width, lineSize.Height ) );
				x += child.DesiredSize.Width;
			}
		}
	}
}
