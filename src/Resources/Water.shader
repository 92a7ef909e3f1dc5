// Water.shader: a plain placeholder for the water surface's render shader. WaterModule finds it by
// name (WaterModule.ShaderName); it declares every property WaterModule.ApplyMaterialSettings sets
// and the _REFRACTION_ON keyword, and draws the surface in plain blue.
Shader "Features Per Second/Ultimate Underwater World/Realistic Interactive Water URP"
{
    Properties
    {
        _ShallowColor ("Shallow Color", Color) = (0.45, 0.95, 0.95, 1)
        _MidColor ("Mid Color", Color) = (0.15, 0.65, 0.92, 1)
        _DeepColor ("Deep Color", Color) = (0.05, 0.25, 0.55, 1)
        _FoamColor ("Foam Color", Color) = (1, 1, 1, 1)
        _CausticsColor ("Caustics Color", Color) = (1, 1, 1, 1)
        _WaterTransparency ("Water Transparency", Float) = 0.45
        _DepthVisibilityNear ("Depth Visibility Near", Float) = 5
        _DepthVisibilityFar ("Depth Visibility Far", Float) = 25
        _DepthDarkeningPower ("Depth Darkening Power", Float) = 1.6
        _DepthAbsorptionStrength ("Depth Absorption Strength", Float) = 0.85
        _WaveAmplitude ("Wave Amplitude", Float) = 0.18
        _WaveScale ("Wave Scale", Float) = 0.12
        _WaveSpeed ("Wave Speed", Float) = 0.55
        _WaveDirectionA ("Wave Direction A", Vector) = (1, 0.35, 0, 0)
        _WaveDirectionB ("Wave Direction B", Vector) = (-0.45, 1, 0, 0)
        _SecondaryWaveAmplitude ("Secondary Wave Amplitude", Float) = 0.05
        _SecondaryWaveScale ("Secondary Wave Scale", Float) = 0.35
        _SecondaryWaveSpeed ("Secondary Wave Speed", Float) = 0.8
        _NormalStrength ("Normal Strength", Float) = 0.65
        _FlowStrength ("Flow Strength", Float) = 0.12
        _FlowScale ("Flow Scale", Float) = 0.08
        _FlowSpeed ("Flow Speed", Float) = 0.18
        _FoamIntensity ("Foam Intensity", Float) = 1.5
        _FoamDistance ("Foam Distance", Float) = 0.6
        _FoamCutoff ("Foam Cutoff", Float) = 0.3
        _FoamSoftness ("Foam Softness", Float) = 0.22
        _ContactFoamStrength ("Contact Foam Strength", Float) = 1
        _CausticsIntensity ("Caustics Intensity", Float) = 0.35
        _CausticsScale ("Caustics Scale", Float) = -0.5
        _CausticsSpeed ("Caustics Speed", Float) = 0.35
        _CausticsDepthFade ("Caustics Depth Fade", Float) = 18
        _RefractionStrength ("Refraction Strength", Float) = 0.055
        _RefractionEnabled ("Refraction Enabled", Float) = 1
        _SpecularIntensity ("Specular Intensity", Float) = 0.7
        _SpecularPower ("Specular Power", Float) = 64
        _GlintIntensity ("Glint Intensity", Float) = 0.45
        _RippleStrength ("Ripple Strength", Float) = 1
        _RippleSize ("Ripple Size", Float) = 1.5
        _RippleSpeed ("Ripple Speed", Float) = 1
        _RippleFade ("Ripple Fade", Float) = 0.965
        _RippleNormalStrength ("Ripple Normal Strength", Float) = 1
        _RippleArea ("Ripple Area", Vector) = (0, 0, 100, 100)
        _RippleRT ("Ripple Texture", 2D) = "gray" {}
    }

    SubShader
    {
        Tags { "RenderType" = "Transparent" "Queue" = "Transparent" "RenderPipeline" = "UniversalPipeline" }

        Pass
        {
            HLSLPROGRAM
            #pragma vertex vert
            #pragma fragment frag
            #pragma shader_feature_local _REFRACTION_ON
            #include "Packages/com.unity.render-pipelines.universal/ShaderLibrary/Core.hlsl"

            float4 vert(float4 vertex : POSITION) : SV_POSITION
            {
                return TransformObjectToHClip(vertex.xyz);
            }

            half4 frag() : SV_Target
            {
                return half4(0.2, 0.5, 0.9, 0.6);
            }
            ENDHLSL
        }
    }
}
