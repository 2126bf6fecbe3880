using System;
using System.Windows;
using System.Windows.Media;

namespace Eldenix.Logs
{
	/// <summary>
	/// Wraps a log Entity for binding. TextColor and Visibility are dependency properties so bound
	/// views update.
	/// </summary>
	public class EntityView : UIElement
	{
		public readonly Entity model;

		public String Time
		{
			get { return model.time; }
		}

		public String TypeStr
		{
			get { return model.getType(); }
		}

		public String Desc
		{
			get { return model.tag; }
		}

		public String Details
		{
			get { return model.text; }
		}

		public static readonly DependencyProperty TextColorProperty = DependencyProperty.Register("TextColor", typeof(Brush), typeof(EntityView));
		public Brush TextColor
		{
			get { return (Brush)GetValue(TextColorProperty); }
			set { SetValue(TextColorProperty, value); }
		}

		/// <summary>
		/// The name Visibility hides the UIElement member of the same name.
		/// </summary>
		public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(EntityView));
		public Visibility Visibility
		{
			get { return (Visibility)GetValue(VisibilityProperty); }
			set { SetValue(VisibilityProperty, value); }
		}

		public EntityView(Entity _model)
		{
			model = _model;
			// Black until Coloring applies the colour of the entry type.
			TextColor = Brushes.Black;
		}

		public void Coloring()
		{
			TextColor = model.getBrush();
		}
	}
}
