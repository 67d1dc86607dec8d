/*
 * Defines a WPF pixel-shader effect base with two subclasses that differ only in the compiled
 * shader they load. Pluma and Ruido are brushes fed to sampler registers 0 and 1. Tempo and
 * Intensidade are doubles pushed to constant registers 0 and 1 whenever they change. Each subclass
 * loads its shader once from the application's Shaders resource folder and shares it across all
 * instances.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace VellaLix
{
    /// <summary>
    /// Base dos efeitos de pluma. A pluma e o ruído entram como texturas (amostras
    /// nos registros 0 e 1) e o resto são escalares nos registros de constantes.
    /// </summary>
    public abstract class EfeitoPluma : ShaderEffect
    {
        public static readonly DependencyProperty PlumaProperty   = RegisterPixelShaderSamplerProperty("Pluma", typeof(EfeitoPluma), 0);
        public static readonly DependencyProperty RuidoProperty   = RegisterPixelShaderSamplerProperty("Ruido", typeof(EfeitoPluma), 1);
        /// <summary>
        /// Defaults to 0; the callback copies each new value into shader constant register 0.
        /// </summary>
        public static readonly DependencyProperty TempoProperty      = DependencyProperty.Register(
            "Tempo", typeof(double), typeof(EfeitoPluma), new UIPropertyMetadata(0.0, PixelShaderConstantCallback(0)));
        /// <summary>
        /// Defaults to 1 and goes to constant register 1.
        /// </summary>
        public static readonly DependencyProperty IntensidadeProperty = DependencyProperty.Register(
            "Intensidade", typeof(double), typeof(EfeitoPluma), new UIPropertyMetadata(1.0, PixelShaderConstantCallback(1)));

        protected EfeitoPluma(PixelShader shader)
        {
            // The explicit updates push the default values to the shader; the property callbacks
            // fire only on later changes.
            PixelShader = shader;
            UpdateShaderValue(PlumaProperty);
            UpdateShaderValue(RuidoProperty);
            UpdateShaderValue(TempoProperty);
            UpdateShaderValue(IntensidadeProperty);
        }

        protected static PixelShader Carregar(string arquivo)
        {
            return new PixelShader
            {
                UriSource = new Uri("pack://application:,,,/Shaders/" + arquivo)
            };
        }

        public Brush Pluma
        {
            get => (Brush)GetValue(PlumaProperty);
            set => SetValue(PlumaProperty, value);
        }
        public Brush Ruido
        {
            get => (Brush)GetValue(RuidoProperty);
            set => SetValue(RuidoProperty, value);
        }
        public double Tempo
        {
            get => (double)GetValue(TempoProperty);
            set => SetValue(TempoProperty, value);
        }
        public double Intensidade
        {
            get => (double)GetValue(IntensidadeProperty);
            set => SetValue(IntensidadeProperty, value);
        }
    }

    public class FumacaEffect : EfeitoPluma
    {
        /// <summary>
        /// Static, so every FumacaEffect instance shares this one PixelShader object.
        /// </summary>
        private static readonly PixelShader Shader = Carregar("Fumaca.ps");
        public FumacaEffect() : base(Shader) { }
    }

    public class FogoEffect : EfeitoPluma
    {
        private static readonly PixelShader Shader = Carregar("Fogo.ps");
        public FogoEffect() : base(Shader) { }
    }
}
