using Xamarin.Forms;
using System;
using System.Linq;

namespace BelroFen.Controls
{
    public class SimpleWrapLayout : Layout<View>
    {
        /// <summary>
        /// Used both as the gap between items in a row and as the gap between rows.
        /// </summary>
        int Spacing = 10;

        protected override SizeRequest OnSizeRequest(double widthConstraint, double heightConstraint)
        {
            double width = 0;
            double height = 0;
            double minWidth = 0;
            double minHeight = 0;
            double currentRowHeight = 0;
            int rowCount = 1;

            if (this.WidthRequest > 0)
                widthConstraint = Math.Min(widthConstraint, WidthRequest);

            // A negative constraint is clamped to 0, and then every child wraps onto its own row.
            var internalWidth = Math.Max(0, widthConstraint);

            if (this.HeightRequest > 0)
                heightConstraint = Math.Min(heightConstraint, HeightRequest);

            var internalHeight = Math.Max(0, heightConstraint);
            // Unlike LayoutChildren, this measures hidden children too, so they can add rows to
            // the requested size.
            foreach (var child in this.Children)
            {
                var sizeRequest = child.GetSizeRequest(internalWidth, internalHeight);
                // Height tracks the tallest child overall; every row is then assumed to be that
                // tall.
                height = Math.Max(height, sizeRequest.Request.Height);

                // Adds Spacing after each item but not to the fit test, so three items 50 wide in a
                // 160 limit wrap on the third, since 60 plus 60 plus 50 exceeds 160.
                var myWidth = width + sizeRequest.Request.Width + Spacing;
                if (myWidth - Spacing > internalWidth)
                {
                    rowCount++;

                    // new row, more height needed

                    currentRowHeight = Math.Max(width, currentRowHeight);
                    width = sizeRequest.Request.Width + Spacing;


                }
                else
                {
                    width = myWidth;

                }

                minHeight = Math.Max(minHeight, sizeRequest.Minimum.Height);
                minWidth = Math.Max(minWidth, sizeRequest.Minimum.Width);

            }

            if (rowCount > 1)
            {
                width = Math.Max(width, currentRowHeight);
                // For three rows of height 30, (30 + 10) * 3 - 10 gives 110.
                height = (height + Spacing) * rowCount - Spacing;
            }

            return new SizeRequest(new Size(width, height), new Size(minWidth, minHeight));
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            double yPos = y;
            double xPos = x;
            double currentRowHeight = 0;
            foreach (var child in this.Children.Where((View c) => c.IsVisible))
            {
                var childSizeRequest = child.GetSizeRequest(width, height);
                var reqWidth = childSizeRequest.Request.Width;
                var reqHeight = childSizeRequest.Request.Height;

                // The offset from x is compared with the width, since x is the layout's own
                // padding origin.
                if (xPos - x + reqWidth > width)
                {
                    // new row!

                    xPos = x;
                    // The row height is updated after this check, so the wrapping child's height
                    // counts toward its own row.
                    yPos += currentRowHeight + Spacing;
                    currentRowHeight = 0;
                    
                }

                // max height per row for child
                currentRowHeight = Math.Max(currentRowHeight, reqHeight);

                var rect = new Rectangle(xPos, yPos, reqWidth, reqHeight);
                LayoutChildIntoBoundingRegion(child, rect);

                xPos += rect.Width + Spacing;
            }
        }
    }
}
