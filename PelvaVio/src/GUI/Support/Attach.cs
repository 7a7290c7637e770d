/*
 * Provides an attached property that lets markup assign a whole InputBindingCollection to any
 * UIElement. Each time the value changes, the callback copies the new collection's entries into
 * the element's own InputBindings. GetInputBindings and SetInputBindings are the static accessor
 * pair that WPF needs for attached-property syntax.
 */
using System.Collections.Generic;
using System.Windows;

namespace PelvaVio.GUI.Support {
    public class Attach {
        public static readonly DependencyProperty InputBindingsProperty 
            = DependencyProperty.RegisterAttached("InputBindings", typeof(System.Windows.Input.InputBindingCollection),
                                                  typeof(Attach),
                                                  new FrameworkPropertyMetadata(new System.Windows.Input.InputBindingCollection(),
                                                                                (sender, e) => {
                                                                                                    var c = sender as UIElement;
                                                                                                    // Targets that are not UIElements have no
                                                                                                    // InputBindings, so the change is ignored for them.
                                                                                                    if (c == null) return;
                                                                                                    // Clearing first replaces the earlier bindings
                                                                                                    // instead of adding to them. Without it, setting the
                                                                                                    // property twice would leave both sets of bindings
                                                                                                    // active.
                                                                                                    c.InputBindings.Clear();
                                                                                                    c.InputBindings.AddRange((System.Windows.Input.InputBindingCollection)e.NewValue);
                                                                                                }));

        public static System.Windows.Input.InputBindingCollection GetInputBindings(UIElement element) {
            return (System.Windows.Input.InputBindingCollection)element.GetValue(InputBindingsProperty);
        }

        public static void SetInputBindings(UIElement element, System.Windows.Input.InputBindingCollection inputBindings) {
            element.SetValue(InputBindingsProperty, inputBindings);
        }
    }
}
