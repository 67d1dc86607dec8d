/*
 * Applies a compiled pixel shader to an element, sending Time to shader constant register 0 and
 * Intensity to register 1 whenever either property changes.
 */
using System;
using System.Windows;
using System.Windows.Media.Effects;

namespace VellaLix
{
    // Efeito de fumaça feito por pixel shader.
    // O efeito sozinho não anima nada: é preciso avançar Time.
    // Intensity dosa a força do efeito.
    public class SmokeEffect : ShaderEffect
    {
        /// <summary>
        /// One PixelShader object serves every instance, and the pack URI needs Smoke.ps built into
        /// the application as a resource.
        /// </summary>
        private static readonly PixelShader Shader = new PixelShader
        {
            UriSource = new Uri("pack://application:,,,/Shaders/Smoke.ps")
        };

        public static readonly DependencyProperty TimeProperty = DependencyProperty.Register(
            nameof(Time), typeof(double), typeof(SmokeEffect),
            new UIPropertyMetadata(0.0, PixelShaderConstantCallback(0)));

        public static readonly DependencyProperty IntensityProperty = DependencyProperty.Register(
            nameof(Intensity), typeof(double), typeof(SmokeEffect),
            new UIPropertyMetadata(1.0, PixelShaderConstantCallback(1)));

        public SmokeEffect()
        {
            PixelShader = Shader;
            // Pushes the defaults, 0 for Time and 1 for Intensity, into the shader now, because
            // the constant callbacks run only when a value changes.
            UpdateShaderValue(TimeProperty);
            UpdateShaderValue(IntensityProperty);
        }

        public double Time
        {
            get => (double)GetValue(TimeProperty);
            set => SetValue(TimeProperty, value);
        }

        public double Intensity
        {
            get => (double)GetValue(IntensityProperty);
            set => SetValue(IntensityProperty, value);
        }
    }
}
