-- 结果文件 (.gtb) 的表结构. 空结果文件模板 Component/test.gtb 由此创建, 每个结果文件由模板复制.
-- 频率, 角度按元数据中的比例存为整数 (freq_scale, theta_scale, phi_scale), 结果值乘以 result_scale.

-- 元数据: 名称 - 值 (template, template_id, freq_scale, key_value, file_type ...)
CREATE TABLE meta (
    name TEXT PRIMARY KEY NOT NULL,
    value TEXT
);

-- 结果: 每个频率, 极化 (0 theta, 1 phi), 角度一行
CREATE TABLE results (
    freq INTEGER NOT NULL,
    polar INTEGER NOT NULL,
    theta INTEGER NOT NULL,
    phi INTEGER NOT NULL,
    real REAL,
    imaginary REAL
);
CREATE INDEX results_freq ON results (freq);

-- 有源测试点: 测量值与折算值 (dBm)
CREATE TABLE result_active (
    direction TEXT NOT NULL,
    rb_freq REAL NOT NULL,
    polar INTEGER NOT NULL,
    theta REAL NOT NULL,
    phi REAL NOT NULL,
    meter_raw_data REAL,
    meter_reading REAL,
    meter_att REAL,
    test_result REAL,
    power_rev REAL
);

-- 测试所用的路损: 链路 (4 TRP, 8 TIS), 频率 (MHz), theta 与 phi 极化的路损 (dB)
CREATE TABLE pathloss (
    freq REAL NOT NULL,
    mode INTEGER NOT NULL,
    theta REAL NOT NULL,
    phi REAL NOT NULL
);
