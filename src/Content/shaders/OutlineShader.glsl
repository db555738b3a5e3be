// Pixel shader of shaders/OutlineShader (GLSL for MonoGame DesktopGL; make_effect.py packs it).
// White pixels stay white; other pixels within BorderSize px of a white pixel get the tint
// colour (R, G, B); everything else is transparent. Colours are premultiplied.
#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif

uniform vec4 ps_uniforms_vec4[2];
#define ImageSize ps_uniforms_vec4[0].xy
#define BorderSize ps_uniforms_vec4[0].z
#define Tint ps_uniforms_vec4[1].xyz
uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

bool isWhite(vec4 c)
{
	return min(min(c.r, c.g), min(c.b, c.a)) > 0.5;
}

void main()
{
	vec2 uv = vTexCoord0.xy;
	if (isWhite(texture2D(ps_s0, uv))) {
		gl_FragColor = vec4(1.0, 1.0, 1.0, 1.0);
		return;
	}
	vec2 texel = 1.0 / ImageSize;
	int size = int(clamp(BorderSize, 0.0, 50.0) + 0.5);
	float limit = float(size * size);
	bool found = false;
	for (int j = 0; j <= 100; j++) {
		if (j > 2 * size || found) break;
		int y = j - size;
		for (int i = 0; i <= 100; i++) {
			if (i > 2 * size) break;
			int x = i - size;
			if (float(x * x + y * y) <= limit
				&& isWhite(texture2D(ps_s0, uv + vec2(float(x), float(y)) * texel))) {
				found = true;
				break;
			}
		}
	}
	gl_FragColor = found ? vec4(Tint, 1.0) : vec4(0.0);
}
