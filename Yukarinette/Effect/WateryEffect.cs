/*
 * Wraps a compiled pixel shader loaded from the application's resources as a WPF effect with two
 * brush inputs, Input bound to sampler register 0 and Target to register 1.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Yukarinette.Effect
{
    public class WateryEffect : ShaderEffect
    {
        public WateryEffect()
        {
            PixelShader pixelShader = new PixelShader();
            pixelShader.UriSource = new Uri(@"pack://application:,,,/WateryEffect.ps");
            PixelShader = pixelShader;
            // After the shader is assigned, each sampler's current value is pushed to its register
            // so the shader starts with both inputs set.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(TargetProperty);
        }

        /// <summary>
        /// The final argument is the sampler register; WPF fills register 0 with the element's own
        /// rendering when Input is left at its default.
        /// </summary>
        public static readonly DependencyProperty InputProperty = ShaderEffect
           .RegisterPixelShaderSamplerProperty("Input", typeof(WateryEffect), 0);
        public static readonly DependencyProperty TargetProperty = ShaderEffect
           .RegisterPixelShaderSamplerProperty("Target", typeof(WateryEffect), 1);

        public Brush Input
        {
            get
            {
                return (Brush)GetValue(InputProperty);
            }
            set
            {
                SetValue(InputProperty, value);
            }
        }
        public Brush Target
        {
            get
            {
                return (Brush)GetValue(TargetProperty);
            }
            set
            {
                SetValue(TargetProperty, value);
            }
        }

    }
}
